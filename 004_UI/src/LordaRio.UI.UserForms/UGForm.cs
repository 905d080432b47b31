using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using UiForm = AsyncClient.DataTypes.Full.UserForm;
using System.ComponentModel;
using System.Drawing;

namespace LordaRio.UI.UserForms
{
	/// <summary>
	/// C# Equivalent of the MFC C UGForm class
	/// used in extension for the IAsyncUIHandler
	/// class to add custom buttons to the UI forms
	/// displayed by the engines.
	/// UGForm is the base class from which all
	/// UI classes are derived.
	/// </summary>
	/// <remarks>
	/// Many UI extensions refer to this class.
	/// To avoid multiple inclusion we included this form in uicommon.dll, which is shared by all DLL's that use these
	/// </remarks>
	public class UGForm : Form	
	{
		#region UIForm reference variables
		/// <summary>
		/// The UIForm object from AsyncClient library
		/// </summary>
		protected UiForm Form;
		#endregion UIForm reference variables

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		#region UGForm return values

		/// <summary>
		/// If the form is of submit type, then the return value is determined by which button was clicked on the form
		/// This variable stores the return value
		/// </summary>
		public int ReturnValue = -1;


		#endregion
		#region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public UGForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This constructor is mostly called for UserForms of type MAKE
		/// </summary>
		/// <param name="form">UIForm object of type MAKE</param>
		/// <param name="ic">Icon to set as the form's title bar icon</param>
		/// <param name="caption">String to set as the form's title bar text</param>
		public UGForm(UiForm form, Icon ic, string caption)
			: this(ic, caption)
		{
			Form = form;
		}

		/// <summary>
		/// This constructor is mainly called for UserForms of type POPUP
		/// </summary>
		/// <param name="ic">Icon to set as the form's title bar icon</param>
		/// <param name="caption">String to set as the form's title bar text</param>
		public UGForm(Icon ic, string caption)
			: this()
		{
			if (ic == null)
			{
				ShowIcon = false;
			}
			else
			{
				Icon = ic;
			}
			Text = caption;
		}
		#endregion
	
		#region UIForm Appearance
		/// <summary>
		/// Initialize form's GUI
		/// </summary>
		public virtual void CreateFormAppearence()
		{

		}
		/// <summary>
		/// Initialize form's GUI
		/// </summary>
		/// <param name="insertLinkInText">boolean value for displaying form.
		/// True to insert the link in language string , False to specify link seperately.</param>
		public virtual void CreateFormAppearence(bool insertLinkInText)
		{
		}
		/// <summary>
		/// Initialize the form's GUI
		/// </summary>
		/// <param name="insertLinkInText">boolean for displaying form</param>
		/// <param name="message">string for user dialog</param>
		/// <param name="link">string for the link</param>
		public virtual void CreateFormAppearence(bool insertLinkInText, string message, string link)
		{
		}
		#endregion
		
		#region Helper Functions
		
		/// <summary>
		/// Get the position of the element on the UIForm from its name and type.
		/// </summary>
		/// <param name="name">element's name as text string</param>
		/// <param name="type">element's type</param>
		/// <returns>-1 if element is not found</returns>
		public int GetElementIndex(string name, ControlType type)
		{
			for (int pos = 0; pos < Form.Controls.Count; pos++)
			{
				if (Form.Controls[pos].Text == name && Form.Controls[pos].Type == type)
				{
					return pos;
				}
			}
			return -1;
		}
		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// <summary> 
		// Required method for Designer support - do not modify 
		// the contents of this method with the code editor.
		// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// UGForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 163);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UGForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "UGForm";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
