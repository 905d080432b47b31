/*
 * Handles part of the main window: clearing recent-connection menus, switching the restore prefix
 * mode, deciding whether the deleted-items menu is offered, sizing the main and destination tab
 * controls to the split panels, keeping the window on screen, opening files picked in the search
 * form, and exchanging auto-update state with a separate updater. Most handlers pass the real work
 * to the shared _controller and to serviceButtons1, which opens files and holds links to the
 * connection menus. Methods that may run off the UI thread route their control changes through
 * InvokeIfRequired. The update handlers share the _autoUpdateEnable and
 * _showUpdaterResultMessageBox flags: mCheckForUpdates_Click sets the latter, so
 * CheckUpdaterExitCode later reports the updater's result with dialogs instead of notification
 * messages.
 */
namespace LordaRio.UI
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO.Pipes;
  using System.Security.Principal;
  using System.Windows.Forms;
  using AsyncClient.DataTypes;
  using AsyncClient.DataTypes.Full;
  using AsyncClient.DataTypes.Enums;
  using LordaRio;
  using LordaRio.UI.UserControls;
  using LordaRio.UI.Controls;
  using LordaRio.UI.Common;
  using LordaRio.UI.UserForms;
  using LordaRio.ServiceClasses;
  using LordaRio.Protection;
  using System.Drawing.Drawing2D;
  using Microsoft.API;

  /// <summary>
  /// This is the main window of the restore utility.  It asynchronously interfaces with a restore server.
  /// </summary>
  public partial class DbMainForm : Form, UserControls.IContainer, IMessageFilter, UiCommon.src.IAutoUpdateMainForm
  {
    #region Events

    /// <summary>
    /// Var this window listen connection menu item clicks 
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void mRecentConnectionsClear_Click(object sender, EventArgs e)
    {
      // The sender decides the scope. The top clear item empties both recent lists, and each
      // per-list clear item empties its own list. Any other item tagged with ClearTagString
      // empties the submenu that owns it. Every path passes true, so removed entries are also
      // handed to RemoveConnection by their menu text.
      try
      {
        if (sender == mRecentConnectionsClear)
        {
          ClearConnectionMenu(mRecentEs, true);
          ClearConnectionMenu(mRecentSql, true);
        }
        else if (sender == mRecentEsClear)
          ClearConnectionMenu(mRecentEs, true);
        else if (sender == mRecentSqlClear)
          ClearConnectionMenu(mRecentSql, true);
        else if (((ToolStripMenuItemEx)sender).Tag as string == DbMainForm.ClearTagString)
        {
          ToolStripMenuItemEx item = (ToolStripMenuItemEx)sender;
          ClearConnectionMenu((ToolStripMenuItemEx)item.OwnerItem, true);
        }
        // These refresh steps run after every branch, so the separators, the service buttons' menu
        // links and their export mode follow the menus as they are now.
        CheckSeparatorVisibility();
        SetServiceButtonsConnectionsMenu();
        serviceButtons1.SetExportMode(_controller);
      }
      catch(Exception ex)
      {
        _controller.Log(LogType.LogTypeError, String.Format("mRecentConnectionsClear_Click error {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Clear connection items of selected connection menu (only connection item)
    /// </summary>
    /// <param name="menu">connection menu</param>
    /// <param name="removeFromXml">should item remove from xml</param>
    private void ClearConnectionMenu(ToolStripMenuItemEx menu, bool removeFromXml)
    {
      // Only items whose exact type is ToolStripMenuItem and whose tag's exact type is ConnectInfo
      // are removed, so derived item types, separators and the clear item stay. After RemoveAt the
      // index steps back, because the next item has moved into slot i and would otherwise be
      // skipped.
      for (int i = 0; i < menu.DropDownItems.Count; i++)
        if (menu.DropDownItems[i].GetType() == typeof(ToolStripMenuItem))
        {
          var item = (ToolStripMenuItem)menu.DropDownItems[i];
          if (item.Tag != null && item.Tag.GetType() == typeof(ConnectInfo))
          {
            menu.DropDownItems.RemoveAt(i);
            i--;
            // With removeFromXml false, only the menu entry goes away.
            if (removeFromXml)
              RemoveConnection((item.Tag as ConnectInfo).MenuItemText);
          }
        }
      // When only a leading separator and the clear item remain, the submenu is hidden. Example:
      // three connections, a separator and the clear item make five entries; after the loop two
      // remain, so Available becomes false.
      if ((menu.DropDownItems.Count == 2) && (menu.DropDownItems[0] is ToolStripSeparator) && ((string)menu.DropDownItems[1].Tag == ClearTagString))
        menu.Available = false;
    }
    
    /// <summary>
    /// Reposition connection list controls after main window resize.
    /// Top and bottom is set in designer, just width should be fitting to panel
    /// </summary>
    /// <param name="offset">width of current panel line</param>
    private void ChangeShowConnectionButtonLocation(int offset)
    {
      // Keeps the button flush with the right edge of Panel2 while its Y stays as set in the
      // designer. For a Panel2 300 pixels wide and a button 24 wide, X becomes 276.
      cbShowConnectionItemList.Location = new Point(splitDBs.Panel2.ClientSize.Width - cbShowConnectionItemList.Width, cbShowConnectionItemList.Location.Y);
    }
    #endregion

    /// <summary>
    /// Var this window listen restore prefix no menu item clicks 
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void mRestorePrefixNo_Click(object sender, EventArgs e)
    {
      try
      {
        // Acts only when this item is not already checked and the switch is accepted. While no
        // file is connected, ShowRestorePrefixChangeForm accepts without asking.
        if (!mRestorePrefixNo.Checked && ShowRestorePrefixChangeForm())
        {
          // The menu checks change first and then the controller's stored mode. With a live
          // connection, the current file is opened again from the controller's file name and last
          // logs folder under the new mode.
          SetRestorePrefixMenuChecks(RestorePrefixMod.No);
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.No;
          if (_controller.Client.IsConnected)
          {
            serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
          }
        }
      }
      catch(Exception ex)
      {
        Log(LogType.LogTypeError, "mRestorePrefixNo_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Var this window listen restore prefix injection menu item clicks 
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void mRestorePrefixInjection_Click(object sender, EventArgs e)
    {
      try
      {
        // Same flow as mRestorePrefixNo_Click, for the Injection mode.
        if (!mRestorePrefixInjection.Checked && ShowRestorePrefixChangeForm())
        {
          SetRestorePrefixMenuChecks(RestorePrefixMod.Injection);
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Injection;
          if (_controller.Client.IsConnected)
          {
            serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
          }
        }
      }
      catch(Exception ex)
      {
        Log(LogType.LogTypeError, "mRestorePrefixInjection_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Var this window listen restore prefix pst menu item clicks 
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void mRestorePrefixPst_Click(object sender, EventArgs e)
    {
      try
      {
        // Same flow as mRestorePrefixNo_Click, for the Pst mode.
        if (!mRestorePrefixPst.Checked && ShowRestorePrefixChangeForm())
        {
          SetRestorePrefixMenuChecks(RestorePrefixMod.Pst);
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Pst;
          if (_controller.Client.IsConnected)
          {
            serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
          }
        }
      }
      catch(Exception ex)
      {
        Log(LogType.LogTypeError, "mRestorePrefixPst_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Var this window listen restore prefix both menu item clicks 
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void mRestorePrefixBoth_Click(object sender, EventArgs e)
    {
      try
      {
        // Same flow as mRestorePrefixNo_Click, for the Both mode.
        if (!mRestorePrefixBoth.Checked && ShowRestorePrefixChangeForm())
        {
          SetRestorePrefixMenuChecks(RestorePrefixMod.Both);
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Both;
          if (_controller.Client.IsConnected)
          {
            serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
          }
        }
      }
      catch(Exception ex)
      {
        Log(LogType.LogTypeError, "mRestorePrefixBoth_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Show screen informing the user that they have connect a file and then make a RestorePrefixChange
    /// </summary>
    /// <returns>Returns true on ok button click</returns>
    private bool ShowRestorePrefixChangeForm()
    {
      // Without a connected client there is no open file to reopen, so the switch is allowed
      // without a prompt.
      if (_controller.Client.IsConnected == false)
        return true;

      // The dialog is built from a label holding the warning text and two buttons, No and Yes,
      // with Yes as the default button.
      var message = new UserForm()
      {
        Controls = new List<AsyncClient.DataTypes.Full.Control>()
        {
          new AsyncClient.DataTypes.Full.Control() { Type = ControlType.ControlTypeLabel, Text = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixSwitchWarning") },
          new AsyncClient.DataTypes.Full.Control() { Type = ControlType.ControlTypeButton, Text = Resources.Buttons.No, DefaultButton = false },
          new AsyncClient.DataTypes.Full.Control() { Type = ControlType.ControlTypeButton, Text = Resources.Buttons.Yes, DefaultButton = true }
        }
      };
      var ynForm = new UGYesNoForm(message, Icon, Resources.Common.WarningDialogTitle, SystemIcons.Question, false, "");
      ynForm.ShowDialog(this);
      
      // A ReturnValue of 1 refuses the switch; any other value lets it go ahead.
      if (ynForm.ReturnValue == 1)
        return false;

      return true;
    }

    /// <summary>
    /// Check if the show deleted items menu should be available
    /// </summary>
    /// <returns>True if the ui should show the menu</returns>
    private bool CheckShowDeletedItemsMenu()
    {
      // When neither UsePelnerixDlls nor UseOlrDlls is set, the mode is forced to None and the
      // menu is hidden.
      if (!(UGController.UsePelnerixDlls || UGController.UseOlrDlls))
      {
        _controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.None;
        mShowDeletedItems.Available = false;
        return false;
      }

      // The option is read lower-cased with an empty default and matched by prefix. "Both" becomes
      // "both" and selects Both, and "deleted_only" starts with "deleted" and selects DeletedOnly.
      // A value starting with "nondeleted" never starts with "deleted", so the order of the tests
      // does not change the result.
      var showDeletedItemsProperty = ProductManager.ReadResourceDefault("Options/ShowDeletedItemsMode", "").ToLower();

      if (showDeletedItemsProperty.StartsWith("nondeleted"))
      {
        _controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.NonDeletedOnly;
      }
      else if(showDeletedItemsProperty.StartsWith("deleted"))
      {
        _controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.DeletedOnly;
      }
      else if (showDeletedItemsProperty.StartsWith("both"))
      {
        _controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.Both;
      }
      else
      {
        // An empty or unrecognised value is the only case that returns true. It sets mode None and
        // leaves the menu's availability as it was. A recognised value fixes the mode and hides
        // the menu.
        _controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.None;
        return true;
      }

      mShowDeletedItems.Available = false;
      return false;
    }

    private void mCloseFile_Click(object sender, EventArgs e)
    {
      _controller.CloseFile(true);
    }

    /// <summary>
    /// Set scaling options for forms that dependent on the DPI settings
    /// </summary>
    private void SetScalingOptions()
    {
      ugMessageControl1.Dock = DockStyle.Fill;
      serviceButtons1.SetScalingOptions();
      SetTabControlsScalingOptions();
    }

    /// <summary>
    /// Set Scaling Options for tab controls
    /// </summary>
    private void SetTabControlsScalingOptions(bool onlyDestTab = false)
    {
      // With onlyDestTab true, only the destination side is resized. The destination side is
      // skipped entirely in standard export mode.
      if (onlyDestTab == false)
        SetMainTabSize();

      if (!_controller.StandardExportMode)
        SetDestinationTabSize();

      // Each workspace is sized from its tab control's width plus an offset, so the tab controls
      // are sized first. The default offsets are -6 in width and 0 in height; at 144 DPI or below
      // 96 they become -5 and +1. Example: a tab control 800 wide gives a workspace 794 wide, or
      // 795 at 144 DPI. At those DPI values the height grows by 1 pixel on each call.
      int widthOffset = -6;
      int heightOffset = 0;

      if (Program.DpiX == 144 || Program.DpiX < 96)
      {
        widthOffset = -5;
        heightOffset = 1;
      }

      if (onlyDestTab == false)
        workspaceMain.Size = new Size(MainTabControl.Width + widthOffset, workspaceMain.Height + heightOffset);

      if (!_controller.StandardExportMode)
        workspaceDestination.Size = new Size(DestinationTabControl.Width + widthOffset, workspaceDestination.Height + heightOffset);
    }

    /// <summary>
    /// Count and set size of main tab control after resizing the main window
    /// </summary>
    private void SetMainTabSize()
    {
      // The control is placed at minus its border's left offset, so its frame sits outside the
      // panel. Bounds minus the border rectangle adds that frame thickness back to the size.
      // Outside standard export mode, splitPanel's width is subtracted. Example in standard mode:
      // Panel1 600 wide, Bounds 610 wide and a border 602 wide give 600 + 610 - 602 - 1 = 607.
      var border = MainTabControl.GetBorderRectangle();

      int rightPanelDifference = 0;

      if (!_controller.StandardExportMode)
        rightPanelDifference = splitPanel.Width;

      int width = splitDBs.Panel1.Size.Width - rightPanelDifference + MainTabControl.Bounds.Width - border.Width - 1;
      int height = splitDBs.Panel1.Size.Height + MainTabControl.Bounds.Height - border.Height - 1;

      MainTabControl.Location = new Point(-border.Left, 0);
      MainTabControl.Size = new Size(width, height);
    }

    /// <summary>
    /// Count and set size of destination tab control after resizing the main window
    /// </summary>
    private void SetDestinationTabSize()
    {
      // Uses the same placement as SetMainTabSize but for Panel2, taking 2 pixels off the width
      // instead of 1.
      var borderDest = DestinationTabControl.GetBorderRectangle();

      DestinationTabControl.Location = new Point(-borderDest.Left, 0);

      var destRect = DestinationTabControl.Bounds;

      // Resizes only when Bounds is wider than the border rectangle; otherwise only the location
      // changes.
      if (destRect.Width > borderDest.Width)
      {
        int widthDest = splitDBs.Panel2.Size.Width + destRect.Width - borderDest.Width - 2;
        int heightDest = splitDBs.Panel2.Size.Height + DestinationTabControl.Bounds.Height - borderDest.Height - 1;

        DestinationTabControl.Size = new Size(widthDest, heightDest);
      }
    }
   
    /// <summary>
    /// Occurs when workspaceMain control size changed.
    /// Calls splitPanel.Invalidate() for draw it again.
    /// </summary>
    /// <param name="sender">control sender</param>
    /// <param name="e">event parameters</param>
    private void workspaceMain_SizeChanged(object sender, EventArgs e)
    {
      try
      {
        splitPanel.Invalidate();
      }
      catch(Exception ex)
      {
        Log(LogType.LogTypeError, "workspaceMain_SizeChanged Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    #region event handlers for demoBanner

    /// <summary>
    /// Hooks up event handlers to the controller for recalculating time.
    /// </summary>
    private void InitializeDemoBanner()
    {
      // Nothing happens without a controller or outside demo mode. Invoke runs the banner setup
      // synchronously on the UI thread, so the banner is visible and bound to the controller
      // before this method returns.
      if (_controller == null) return;
      if (_controller.DemoMode == DemoModes.DemoNone) return;
      
      Invoke((MethodInvoker)delegate()
      {
        demoBanner.Visible = true;
        demoBanner.InitializeBanner(_controller);
      });
    }
    #endregion

    /// <summary>
    /// Set service buttons connections menu link
    /// </summary>
    private void SetServiceButtonsConnectionsMenu()
    {
      // mRecentConnectionsClear_Click calls this after changing the menus, so the service buttons
      // point at the current menu objects.
      serviceButtons1.ConnectMenu = mNewConnection.DropDown;
      serviceButtons1.MRecentConnections = mRecentConnections;
    }

    /// <summary>
    /// Check if any control of right panel have focus
    /// </summary>
    /// <returns>True if right panel have focus</returns>
    private bool RightPanelFocused()
    {
      // Focus in the destination tree, list or preview, or on the show-connection button, counts
      // as the right panel. Anything else counts as the left side.
      if (UGController.ControlIsFocused(workspaceDestination.TreeControl) ||
        UGController.ControlIsFocused(workspaceDestination.ListControl) ||
        UGController.ControlIsFocused(workspaceDestination.PreviewTab) ||
        cbShowConnectionItemList.Focused)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Get list control from source or destination panel
    /// </summary>
    /// <returns>Right or left list control</returns>
    private UGListControl GetCurrentListControl()
    {
      // The destination list is returned only while the right panel has focus; otherwise the list
      // of the active tab's workspace is returned.
      if (RightPanelFocused())
        return workspaceDestination.ListControl;
      else
        return GetActivePageWorkspace().ListControl;
    }

    /// <summary>
    /// Get preview control from source or destination panel
    /// </summary>
    /// <returns>Right or left preview control</returns>
    private UGPreviewTab GetCurrentPreviewControl()
    {
      // Follows the same rule as GetCurrentListControl, for preview tabs.
      if (RightPanelFocused())
        return workspaceDestination.PreviewTab;
      else
        return GetActivePageWorkspace().PreviewTab;
    }

    /// <summary>
    /// Collects, in tab order, the first UGWorkspace among each tab page's direct child controls; a
    /// page without one adds nothing. The scan runs on the UI thread. If it throws, the error is
    /// logged and whatever was gathered so far is returned.
    /// </summary>
    private List<UGWorkspace> GetWorkspaceList()
    {
      var ws = new List<UGWorkspace>();

      try
      {
        InvokeIfRequired(delegate()
          {
            foreach (TabPage tp in MainTabControl.TabPages)
              foreach (System.Windows.Forms.Control c in tp.Controls)
                if (c is UGWorkspace)
                {
                  ws.Add((UGWorkspace)c);
                  break;
                }
          });
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, "GetWorkspaceList Error: " + ex.Message + " " + ex.StackTrace);
      }

      return ws;
    }

    /// <summary>
    /// Invoke command if it's required
    /// </summary>
    /// <param name="method">command</param>
    private void InvokeIfRequired(MethodInvoker method)
    {

      // From another thread, Invoke blocks the caller until the UI thread has run the method. On
      // the UI thread, the method runs directly.
      if (InvokeRequired)
      {
        Invoke(method);
        return;
      }

      method.Invoke();
    }

    private void mSearchEDBs_Click(object sender, EventArgs e)
    {
      ShowSearchEdbForm();
    }

    /// <summary>
    /// Show search edb form. Open result file if found "ok" in form
    /// </summary>
    private void ShowSearchEdbForm(bool loadSelectedDrives = false)
    {
      try
      {
        // The search form is created once and kept. loadSelectedDrives affects only that first
        // creation, and later calls reuse the same form.
        if (_frmSearchFiles == null)
          _frmSearchFiles = new SearchFilesForm(_controller,
                                                Icon,
                                                loadSelectedDrives);

        // After the form closes, outcomes are checked in this order. A need for admin rights sets
        // _openAdminRoleAfterClose and closes the main window. Otherwise a selected file is opened
        // by path. Otherwise a selected stream is opened under its MHD file name.
        _frmSearchFiles.Execute(this);
        if (_frmSearchFiles.NeedAdminRights)
        {
          _openAdminRoleAfterClose = true;
          Close();
        }
        else if (_frmSearchFiles.SelectedFile != null)
          serviceButtons1.OpenFile(_frmSearchFiles.SelectedFile.FullName,
                                   true,
                                   _frmSearchFiles.LogFilesPath);
        else if (_frmSearchFiles.SelectedFileStream != null)
        {
          // UseMhdStream is raised before OpenFile and lowered after it, so the stream mode covers
          // only this one open.
          _controller.UseMhdStream = true;
          _controller.MhdStream = _frmSearchFiles.SelectedFileStream;
          string mdhName = _frmSearchFiles.SelectedMhdFileName;
          serviceButtons1.OpenFile(mdhName, true, _frmSearchFiles.LogFilesPath);
          _controller.UseMhdStream = false;
        }
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("ShowSearchEdbForm error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Change Form text.
    /// </summary>
    private void SetFormCaption()
    {
      // When the version is shown, the caption follows the mask "{0} - <version label> {1} - {2}",
      // filled with the title, short build and license string. Example: title "Tool", label
      // "Version:", build "B" and an empty license string give "Tool - Version B - ".
      string formTitle = ProductManager.ReadResource("App/FormTitle").TrimEnd(' ');
      if (ProductManager.ShowVersionInFormCaption)
      {
        string versionName = ProductManager.ReadResource("App/Strings/About/Version").TrimEnd(' ');
        // Let's obtain the version text without the punctuation ending
        string versionData = versionName.TrimEnd(':');
        // The mask is also kept in _mainWindowCaptionMask.
        _mainWindowCaptionMask = "{0} - " + versionData + " {1} - {2}";
        formTitle = String.Format(_mainWindowCaptionMask, formTitle, ProductManager.ShortBuildVersion,
                                                          _keyWorker.GetLicenseString(_license));
      }

      // Trailing spaces are cut before trailing dashes. In the example above, "Tool - Version B -
      // " becomes "Tool - Version B -" and then "Tool - Version B ", with its last space kept.
      string val = formTitle.TrimEnd(' ');
      formTitle = val.TrimEnd('-');

      Text = formTitle;
    }

    /// <summary>
    /// Calculate where to open form. Does not go under taskbar lines
    /// </summary>
    private void CalculateFormLocation()
    {
      try
      {
        // diff is how far the right edge overshoots the virtual screen width, and a negative diff
        // shifts the window left by that amount. Example: screen width 1920, X 1500 and Width 600
        // give diff -180, so x becomes 1320.
        int x = Location.X;
        int diff = SystemInformation.VirtualScreen.Width - Location.X - Width;

        if (diff < 0)
        {
          int left = x + diff;
          if (left > 0)
            x = left;
          else
          {
            // When the shift would reach or pass the left edge, x becomes 0. A window wider than
            // the screen is narrowed to MinimumSize.Width if the screen is at least that wide, and
            // to the screen width otherwise.
            if (Width > SystemInformation.VirtualScreen.Width)
              Width = SystemInformation.VirtualScreen.Width >= MinimumSize.Width ? MinimumSize.Width : SystemInformation.VirtualScreen.Width;
            x = 0;
          }
        }

        int y = Location.Y;

        // The vertical correction applies only when the taskbar is at the bottom. It measures
        // against the primary screen's working area. Example: working height 1040, Y 700 and
        // Height 400 give bottom -60, so y becomes 640.
        if (_taskBarLocation == TaskBarLocation.Bottom)
        {
          int bottom = Screen.PrimaryScreen.WorkingArea.Height - Location.Y - Height;

          if (bottom < 0)
          {
            int top = y + bottom;
            if (top > 0)
              y += bottom;
            else
            {
              // Follows the same fallback as the horizontal case. y becomes 0, and a window taller
              // than the virtual screen is set to its minimum height or to the screen height.
              if (Height > SystemInformation.VirtualScreen.Height)
                Height = SystemInformation.VirtualScreen.Height >= MinimumSize.Height ? MinimumSize.Height : SystemInformation.VirtualScreen.Height;
              y = 0;
            }
          }
        }

        Location = new Point(x, y);
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("CalculateFormLocation error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Calculate task bar location for current operation system
    /// </summary>
    private TaskBarLocation _taskBarLocation
    {
      get
      {
        // Computed from the primary screen on every read. A working area as wide as the screen
        // means a horizontal taskbar: Top if the area's Top is above 0, else Bottom. A narrower
        // area means Left if its Left is above 0, else Right. With no reserved area at all, the
        // result is Bottom.
        TaskBarLocation tbl = TaskBarLocation.Bottom;

        if (Screen.PrimaryScreen.WorkingArea.Width == Screen.PrimaryScreen.Bounds.Width)
        {
          if (Screen.PrimaryScreen.WorkingArea.Top > 0)
            tbl = TaskBarLocation.Top;
        }
        else
          tbl = Screen.PrimaryScreen.WorkingArea.Left > 0 ? TaskBarLocation.Left : TaskBarLocation.Right;

        return tbl;
      }
    }

    /// <summary>
    /// Get SplitDBs SplitterDistance. Wrapper for ExportMode special processing
    /// </summary>
    private int SplitDBsSplitterDistance
    {
      get
      {
        // In standard export mode, Panel1's width is reported in place of SplitterDistance. A null
        // controller falls through to SplitterDistance.
        if (_controller != null && _controller.StandardExportMode)
          return splitDBs.Panel1.Width;

        return splitDBs.SplitterDistance;
      }
    }

    /// <summary>
    /// Close programm after updating, for allow to replace restore.exe
    /// </summary>
    public void CloseToUpdate()
    {
      try
      {
        // Replies to the updater through its input stream. "[ClosingSuccess]" is sent before
        // closing when the controller exists and is not saving. Otherwise "[CantClose]" is sent,
        // which also covers a null controller. ShowCloseDialog is cleared before CloseForm runs.
        if (_controller != null && _controller.CurrentState != State.ST_SAVING) 
        {
          Log(LogType.LogTypeFull, "CloseToUpdate");
          UiCommon.src.AutoUpdateCommonResources.UpdaterInputStream("[ClosingSuccess]");
          _controller.ShowCloseDialog = false;
          CloseForm();
        }
        else
          UiCommon.src.AutoUpdateCommonResources.UpdaterInputStream("[CantClose]");
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("CloseToUpdate error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Handle click on DisableAutoUpdates menuitem
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">clicked menu</param>
    private void mDisableAutoUpdates_Click(object sender, EventArgs e)
    {
      try
      {
        // The flag is inverted first. Then the menu check copies it, so the item shows checked
        // while _autoUpdateEnable is true, and the new value is saved as "1" or "0".
        _autoUpdateEnable = !_autoUpdateEnable;
        ChangeUpdateMenusStates(true);

      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("mDisableAutoUpdates_Click error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Handle click on UpdateAutomatically menuitem
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">clicked menu</param>
    private void mUpdateAutomatically_Click(object sender, EventArgs e)
    {
      try
      {
        // The check state is toggled by hand. It is then saved as "1" or "0" under
        // UpdateAutomatically and sent to the updater as "[RefreshAutoUpdateFlag]" followed by the
        // same digit, so both carry the state after the toggle.
        mUpdateAutomatically.CheckState = mUpdateAutomatically.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
        ProductManager.SetUserResource("UpdateAutomatically", string.Format("{0}", Convert.ToInt32(mUpdateAutomatically.CheckState == CheckState.Checked)));
        UiCommon.src.AutoUpdateCommonResources.UpdaterInputStream("[RefreshAutoUpdateFlag]" + (mUpdateAutomatically.Checked ? "1" : "0"));
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("mUpdateAutomatically_Click error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Handle click on CheckForUpdates menuitem
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">clicked menu</param>
    private void mCheckForUpdates_Click(object sender, EventArgs e)
    {
      try
      {
        // The flag makes CheckUpdaterExitCode answer with dialogs rather than notification
        // messages. The update process is then launched with true.
        _showUpdaterResultMessageBox = true;
        Program.LaunchUpdateProcess(true);
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("mCheckForUpdates_Click error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Chesk exit code of updater and if need shows messge box with information row 
    /// </summary>
    public void CheckUpdaterExitCode()
    {
      try
      {
        // Nothing is reported while ProductManager has auto updates disabled.
        if (!ProductManager.AutoUpdatesEnable)
          return;
        // Dialog branch: one dialog per known exit code. The error, not-found and
        // service-unavailable cases show a dialog carrying the support link. Only the error dialog
        // is routed through InvokeIfRequired.
        if (_showUpdaterResultMessageBox)
        {
          if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NoUpdates)
          {
            string text = ProductManager.ReadResource("App/Strings/AutoUpdate/DialogMessages/LatestVersionInstalled");
            // The text is formatted only if it has a "{0}" slot, so a resource without one is
            // shown as read.
            if (text.Contains("{0}"))
              text = String.Format(text, ProductManager.ProductName);
            ORMessageBox.Execute(Resources.Common.CompanyName, text, "", SystemIcons.Information, this);
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.Error)
          {
            InvokeIfRequired(delegate()
            {
              string message = ProductManager.ReadResource("App/Strings/AutoUpdate/DialogMessages/SomeErrorOccurred");
              var dlgHyperLink = new UGHyperLinkForm(Icon, Resources.Common.CompanyName, message, ProductManager.SupportUrl, SystemIcons.Exclamation);
              dlgHyperLink.ShowDialog(this);
            });
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NoConnection)
          {
            string message = ProductManager.ReadResource("App/Strings/AutoUpdate/DialogMessages/NoConnection");
            ORMessageBox.Execute(Resources.Common.CompanyName, message, "", SystemIcons.Exclamation, this);
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NotFound)
          {
            string message = ProductManager.ReadResource("App/Strings/AutoUpdate/DialogMessages/NotFound");
            var dlgHyperLink = new UGHyperLinkForm(Icon, Resources.Common.CompanyName, message, ProductManager.SupportUrl, SystemIcons.Exclamation);
            dlgHyperLink.ShowDialog(this);
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.ServiceUnavailable)
          {
            string message = ProductManager.ReadResource("App/Strings/AutoUpdate/DialogMessages/ServiceUnavailable");
            var dlgHyperLink = new UGHyperLinkForm(Icon, Resources.Common.CompanyName, message, ProductManager.SupportUrl, SystemIcons.Exclamation);
            dlgHyperLink.ShowDialog(this);
          }
        }
        else
        {
          // Notification branch: an exit code with no matching case leaves the message empty, and
          // nothing is shown.
          string message = String.Empty;
          NotificationMessage.MessageTypes messageType = NotificationMessage.MessageTypes.Information;

          if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NoUpdates)
            message = ProductManager.ReadResource("App/Strings/AutoUpdate/Messages/CheckingSuccessNoUpdates");
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NoConnection)
          {
            message = ProductManager.ReadResource("App/Strings/AutoUpdate/Messages/NoConnection");
            messageType = NotificationMessage.MessageTypes.Error;
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.NotFound)
          {
            message = ProductManager.ReadResource("App/Strings/AutoUpdate/Messages/NotFound");
            messageType = NotificationMessage.MessageTypes.Error;
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.ServiceUnavailable)
          {
            message = ProductManager.ReadResource("App/Strings/AutoUpdate/Messages/ServiceUnavailable");
            messageType = NotificationMessage.MessageTypes.Error;
          }
          else if (UiCommon.src.AutoUpdateCommonResources.UpdateExitCodes == UiCommon.src.AutoUpdateCommonResources.ExitCodes.Error)
          {
            message = ProductManager.ReadResource("App/Strings/AutoUpdate/Messages/CheckingFaildSomeError");
            messageType = NotificationMessage.MessageTypes.Error;
          }

          if (!String.IsNullOrEmpty(message))
          {
            // Only error messages also open the notification panel. The message itself is added
            // for every non-empty text, whatever its type.
            if (messageType == NotificationMessage.MessageTypes.Error)
              Notification(UGCommand.ShowNotificationPanel, null);
              ugMessageControl1.AddMessage(new NotificationMessage(NotificationMessage.MessageId.CurrentVersion, messageType, message, "", true, true));
          }
        }
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("mCheckForUpdates_Click error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    #region Update Manager

    /// <summary>
    /// Change menus states for update (UpdateAutomatically and DisableAutoupdate menus)
    /// </summary>
    /// <param name="saveSatting">if true save seatting in resourses.xml file</param>
    private void ChangeUpdateMenusStates(bool saveSatting)
    {
      try
      {
        // With saveSatting false, only the menu check changes. With true, 1 or 0 is also stored
        // under AutoUpdateEnable.
        mDisableAutoUpdates.Checked = _autoUpdateEnable;
        if (saveSatting)
        {
          ProductManager.SetUserResource("AutoUpdateEnable", string.Format("{0}", Convert.ToInt32(_autoUpdateEnable)));
        }
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("ChangeUpdateMenusStates error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Get browse window  handle and collaps it to prevent software closing before update
    /// </summary>
    public void SetUpdateFormOwner()
    {
      try
      {
        // Passes this window together with the open-file dialog title to the shared helper.
        UiCommon.src.AutoUpdateCommonResources.SetUpdateFormOwner(this, Resources.OpenFileDialog.Title);
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("SetUpdateFormOwner error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Return collapsed before SetUpdateFormOwner update form 
    /// </summary>
    private void BringToFrontUpdateForm()
    {
      try
      {
        // Returns early unless an update form handle is known and an update process is still
        // running. Only then is that window brought to the foreground.
        if (UiCommon.src.AutoUpdateCommonResources.UpdateFormHandle == IntPtr.Zero)
          return;

        if (!UiCommon.src.AutoUpdateCommonResources.HasUpdateProcess)
          return;

        Win32.SetForegroundWindow(UiCommon.src.AutoUpdateCommonResources.UpdateFormHandle);
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("BringToFrontUpdateForm error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }
    /// <summary>
    /// Only the text "1" checks the menu item; any other value, including null, unchecks it. The
    /// change is made on the UI thread.
    /// </summary>
    public void RefreshAutoUpdateFlag(string value)
    {
      try
      {
        InvokeIfRequired(delegate()
        {
          mUpdateAutomatically.CheckState = value == "1" ? CheckState.Checked : CheckState.Unchecked;
        });
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("RefreshAutoUpdateFlag error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }

    /// <summary>
    /// Disable or enable update menu item
    /// </summary>
    public void SetCheckForUpdateState()
    {
      try
      {
        InvokeIfRequired(delegate()
        {
          // The menu item is disabled while an update process is running, so another check cannot
          // be started from it until that process ends.
          mCheckForUpdates.Enabled = !UiCommon.src.AutoUpdateCommonResources.HasUpdateProcess;
        });
      }
      catch (Exception ex)
      {
        Log(LogType.LogTypeError, String.Format("SetCheckForUpdateState error: {0}  {1}", ex.Message, ex.StackTrace));
      }
    }
    #endregion

  }
}
