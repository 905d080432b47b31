/*
 * Shows one query, its simplified form and one of three parse trees, chosen by radio buttons: the
 * parsed original, the parsed simplified query, or a tree the controller builds for the backend.
 * UpdateTree stores the query, fills both text boxes and rebuilds the tree for whichever button is
 * checked. Each button's handler rebuilds the tree from the stored query when that button becomes
 * checked. A user close only hides the form, so the same instance can be shown and updated again.
 */
using System;
using System.Windows.Forms;
using TinyPG.Sql;

namespace LordaRio.UI.UserForms
{
  public partial class SqlDebugForm : Form
  {
    /// <summary>
    /// Query from the last UpdateTree call, which the radio handlers reparse; before any update
    /// they parse the empty string.
    /// </summary>
    string _currentQuery = "";

    public SqlDebugForm(LordaRio.UI.SqlSearchController sqlController)
    {
      InitializeComponent();
      this._sqlController = sqlController;

      this.FormClosing +=
        new FormClosingEventHandler(SqlDebugForm_FormClosing);

      rbOriginalTree.CheckedChanged +=
        new EventHandler(rbOriginalTree_CheckedChanged);

      rbSimplifiedTree.CheckedChanged +=
        new EventHandler(rbSimplifiedTree_CheckedChanged);

      rbBackendTree.CheckedChanged +=
        new EventHandler(rbBackendTree_CheckedChanged);

    }

    void rbBackendTree_CheckedChanged(object sender, EventArgs e)
    {
      // CheckedChanged also fires on the button that loses the check, so only the newly checked
      // button rebuilds the tree.
      if (!rbBackendTree.Checked)
      {
        return;
      }

      ParseTree pt = 
        _sqlController.CreateTreeForBackEnd(_currentQuery);
        

      Populate(this.tvParseTree, pt);
    }

    void rbSimplifiedTree_CheckedChanged(object sender, EventArgs e)
    {
      if (!rbSimplifiedTree.Checked)
      {
        return;
      }

      string simplifiedQuery = _sqlController.SimplifyQuery(_currentQuery);

      ParseTree pt = this._sqlController.SqlParser.Parse(simplifiedQuery);

      Populate(this.tvParseTree, pt);
    }

    void rbOriginalTree_CheckedChanged(object sender, EventArgs e)
    {
      if (!rbOriginalTree.Checked)
      {
        return;
      }

      ParseTree pt =
        this._sqlController.SqlParser.Parse(_currentQuery);

      Populate(this.tvParseTree, pt);
    }

    void SqlDebugForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Only a close by the user is cancelled; other close reasons, such as application exit,
      // close the form normally.
      if (e.CloseReason != CloseReason.UserClosing)
      {
        return;
      }

      e.Cancel = true;
      this.Hide();
    }

    public void UpdateTree(string queryString)
    {
      _currentQuery = queryString;

      this.tbOriginalQuery.Text = queryString;

      // Computed on every update, even when the tree mode is not Simplified, so the text box
      // always shows it.
      string simplifiedQuery = _sqlController.SimplifyQuery(queryString);
      this.tbSimplifiedQuery.Text = simplifiedQuery;

      if (this.rbOriginalTree.Checked)
      {
        ParseTree pt = this._sqlController.SqlParser.Parse(queryString);
        Populate(this.tvParseTree, pt);
        return;

      }

      if (this.rbSimplifiedTree.Checked)
      {
        ParseTree pt = this._sqlController.SqlParser.Parse(simplifiedQuery);
        Populate(this.tvParseTree, pt);
        return;
      }

      if (this.rbBackendTree.Checked)
      {
        
        ParseTree pt =
          _sqlController.CreateTreeForBackEnd(queryString);

        Populate(this.tvParseTree, pt);
        return;
      }
    }

    static void Populate(TreeView treeview, ParseTree parsetree) {
      // Hiding the view and suspending layout stops it from redrawing after each added node.
      treeview.Visible = false;
      treeview.SuspendLayout();
      treeview.Nodes.Clear();
      treeview.Tag = parsetree;
      // Only the first root node is shown; an empty parse tree leaves the view empty.
      if (parsetree.Nodes.Count > 0) {
        ParseNode n = parsetree.Nodes[0];
        TreeNode tn = new TreeNode(n.Text);
        tn.Tag = n;
        treeview.Nodes.Add(tn);
        PopulateNode(tn, n);
      }
      treeview.ExpandAll();
      treeview.ResumeLayout();
      treeview.Visible = true;
    }

    /// <summary>
    /// Depth-first recursion that keeps the ParseNode order and tags each TreeNode with its
    /// ParseNode.
    /// </summary>
    static void PopulateNode(TreeNode node, ParseNode start) {
      foreach (ParseNode n in start.Nodes) {
        TreeNode tn = new TreeNode(n.Text);
        tn.Tag = n;
        node.Nodes.Add(tn);
        PopulateNode(tn, n);
      }
    }


  }
}
