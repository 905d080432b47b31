/*
 * Adjusts the main form's menus to the product library that was loaded and to the state of the
 * opened file, and handles several menu and panel events. SetMenuItemsByProduct shows or hides
 * product-specific items and then calls CheckInjectionMode and SetSaveFileText. Reopening with
 * logs asks for confirmation and then sends a ReloadFile command to the controller.
 * SetReopenDatabaseLogsMenuState keeps that menu entry's title in step with the reopen choice.
 * Global hotkeys are switched off while the main menu is active, and resources are released on
 * dispose.
 */
namespace LordaRio.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using UiCommon.src;
	using LordaRio.ServiceClasses;
	using LordaRio.UI.UserControls;
	using LordaRio.UI.Controls;
	using ZetaLongPaths;
	using belrara.src.UGNET.UserControls.FileDlgExtenders;
	using LordaRio.UI.Common;
	using LiveServerModes = LordaRio.ServiceClasses.LiveServerMode;
	using ShowDeletedItemsModes = LordaRio.UI.UGController.ShowDeletedItemsMode;

	/// <summary>
	/// Main form for module.
	/// </summary>
	public partial class DbMainForm : Form, LordaRio.UI.UserControls.IContainer, System.Windows.Forms.IMessageFilter, IAutoUpdateMainForm
	{
		/// <summary>
		/// Set UI Controls visibility according to selected product
		/// </summary>
		private void SetMenuItemsByProduct()
		{
			// Most of the items below depend on this flag, so they appear only when the Es product
			// is initialized with the Pelnerix libraries.
			var esDllInUse = UGController.InitedDll == UGController.ProductsNames.Es && UGController.UsePelnerixDlls;

			standardSaveToES.Available = esDllInUse;

			// Here the item becomes available only with the Es libraries. The resource check below
			// can still hide it in either case.
			if (_controller.ShowDeletedItems != UGController.ShowDeletedItemsMode.Unknown) //if mode is defined by command line
				mShowDeletedItems.Available = esDllInUse;

			// if "restricting" resource exists, no radiobuttons will be available
			if (!string.IsNullOrEmpty(ProductManager.ReadResourceDefault("Options/ShowDeletedItemsMode", "").ToLower()))
				mShowDeletedItems.Available = false;

			PSTEncoding.Available = esDllInUse;

			mShowMailboxMismatchWarning.Available = esDllInUse;

			// The time item has a second way to be shown: the Olr product loaded with the Olr
			// libraries.
			mTime.Available = esDllInUse || (UGController.InitedDll == UGController.ProductsNames.Olr && UGController.UseOlrDlls);

			// Injection mode is checked before the save text is chosen.
			CheckInjectionMode();

			// set 'save' menu entry to 'Save to PST/OST' or simply 'Save to Mailboxes'
			SetSaveFileText();

			// The incomplete-messages item needs three things together: the Es product, either the
			// Pelnerix or the Olr libraries, and the ProductManager flag.
			if (UGController.InitedDll == UGController.ProductsNames.Es && (UGController.UsePelnerixDlls || UGController.UseOlrDlls) && ProductManager.ShowIncompleteMessagesMenu)
				mIncompleteMessages.Available = true;
			else
				mIncompleteMessages.Available = false;

			// This reads the current Available state of each listed item, so it comes after the
			// assignments above. The separator is hidden only when every listed item is hidden.
			if (!Language.Available && !PSTEncoding.Available && !mIncompleteMessages.Available
					&& !mShowDeletedItems.Available && !mTime.Available && !mRestorePrefix.Available && !mUpdateOptions.Available)
				mSeparator3.Available = false;
			else
				mSeparator3.Available = true;
		}

		/// <summary>
		/// sets 'save' menu entry to 'Save to PST/OST' or simply 'Save to Mailboxes'
		/// </summary>
		private void SetSaveFileText()
		{
			if ((UGController.UsePelnerixDlls && UGController.InitedDll == UGController.ProductsNames.Es)
					|| (UGController.UseOlrDlls && UGController.InitedDll == UGController.ProductsNames.Olr))
			{
				// The opened file's extension is shown in upper case when it passes this check.
				// Otherwise the text falls back to "PST".
				var fileType = !string.IsNullOrEmpty(UGController.OpenedFileExtension)
								&& (UGController.OpenedFileExtension.ToUpper() == "OST" || UGController.OpenedFileExtension.ToLower() == "PST")
									? UGController.OpenedFileExtension.ToUpper() : "PST";

				// The resource string is a format pattern that takes the file type as its only
				// argument.
				mSaveFile.Text = string.Format(ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SaveFile"), fileType);
			}
			else if (UGController.UseDrSqlDlls && UGController.InitedDll == UGController.ProductsNames.DrSql)
				mSaveFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SaveFileDrsql");
			else
				mSaveFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SaveFileCmn");
		}

		private void splitPanel_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			try
			{
				// The split is changed only by a left double-click while at least one source in
				// the new-connection menu is connected.
				if (MouseButtons.Left == e.Button
					&& 0 < GetConnectedSourcesCnt(mNewConnection.DropDownItems)) //has active sources
				{
					// For example, a split of width 1000 and a panel of width 10 give a distance
					// of 500 + 5 = 505.
					splitDBs.SplitterDistance = (splitDBs.Width / 2) + (splitPanel.Width / 2);
					// The moving handler is called directly with a null sender, and the new
					// distance is passed as the split position.
					splitDBs_SplitterMoving(null, new SplitterCancelEventArgs(0, 0, splitDBs.SplitterDistance, 0));
				}
			}
			catch (Exception exException)
			{
				// Errors are logged and not rethrown, so a failed layout change leaves the form
				// running.
				Log(LogType.FileAndView, @"splitPanel_MouseDoubleClick error: " + exException.Message + @"  " + exException.StackTrace);
			}
		}

		private void mAttachToSqlServer_Click(object sender, EventArgs e)
		{
			this.serviceButtons1.OpenSqlServer();
		}

		/// <summary>
		/// Recent connections menu item by DB source type
		/// </summary>
		private ToolStripMenuItemEx GetRecentMenuByType(InjectionTypes injectionTypes)
		{
			// While live-server mode is on, every source type shares one recent-connections menu.
			if (_controller.LiveServerMode == LiveServerModes.Off)
				return injectionTypes == InjectionTypes.Mailboxes ? this.mRecentEs : this.mRecentSql;
			else
				return this.mRecentConnections;
		}

		private ToolStripSeparator GetRecentMenuSeparatorByType(InjectionTypes injectionTypes)
		{
			// Unlike GetRecentMenuByType, this does not check live-server mode.
			return injectionTypes == InjectionTypes.Mailboxes ? this.mRecentEsSeparator : this.mRecentSqlSeparator;
		}

		private void ReopenDatabaseWithLogs()
		{
			try
			{
				var spQuestingCaption = ProductManager.ReadResource("App/Strings/DialogForms/ReloadFileConfirmationBody");
				var spConfirmationCaption = ProductManager.ReadResource("App/Strings/DialogForms/ReloadFileConfirmationCaption");

				// Any answer other than Yes cancels the reload.
				if (_controller.ShowYesNoDialog(spQuestingCaption, spConfirmationCaption, this.Icon, SystemIcons.Question, this) != DialogResult.Yes)
					return;

				//we should open Log folders dialog if:
				//a) open DB without logs or
				//b) open DB with logs and received notification of not found logs

				if (_controller.FileOpenedWithLogs && !_controller.ReceivedLogsNotFoundNotify)
					_controller.Notify(UGCommand.ReloadFile, new ReloadFileArgs(_controller.FileName, false, ""), "");
				else
				{
					// The folder dialog starts in the database file's own directory.
					string spInitialLogsFolder = ZlpPathHelper.GetDirectoryName(_controller.FileName);
					string spFolderWithLogs = CustomOpenFileDialog.SelectLogsFolderDialog(spInitialLogsFolder, this.Handle);

					// If the dialog returns an empty folder, the file is not reloaded.
					if (!string.IsNullOrEmpty(spFolderWithLogs))
						_controller.Notify(UGCommand.ReloadFile, new ReloadFileArgs(_controller.FileName, false, spFolderWithLogs), "");
				}

			}
			catch (Exception exException)
			{
				Log(LogType.FileAndView, @"mReopenDatabaseLogs_Click error: " + exException.Message + @"  " + exException.StackTrace);
			}

		}

		private void mReopenDatabaseLogs_Click(object sender, EventArgs e)
		{
			ReopenDatabaseWithLogs();
		}

		/// <summary>
		/// Sets enable/disable state for mReopenDatabaseLogs menu item and change it's title. Thread safe method.
		/// </summary>
		private void SetReopenDatabaseLogsMenuState()
		{
			try
			{
				// While the log types list is empty, the menu item is left as it is.
				if (UGController.LogsTypesList.Count == 0) //root folder of PTS workspace doesn't initialized
					return;

				// The delegate repeats the branch in ReopenDatabaseWithLogs, so the title always
				// names the action that click will take.
				MethodInvoker methodInvoker = delegate
				{
					if (UGController.CanHaveLogsFiles(_controller.FileName)) //open PST/OST/DBs/Mailboxes
					{
						mReopenDatabaseLogs.Available = true;

						if (_controller.FileOpenedWithLogs && !_controller.ReceivedLogsNotFoundNotify)
							mReopenDatabaseLogs.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/ReopenDatabaseWithoutLogs");
						else
							mReopenDatabaseLogs.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/ReopenDatabaseWithLogs");
					}
					else
						mReopenDatabaseLogs.Available = false; //e.g. drsql file
				};

				// The update is passed to InvokeIfRequired, which lets callers on other threads
				// change the menu item.
				InvokeIfRequired(methodInvoker);
			}
			catch (Exception exception)
			{
				Log(LogType.FileAndView, @"SetReopenDatabaseLogsMenuState error: " + exception.Message + @"  " + exception.StackTrace);
			}
		}

		private void workspaceMain_Load(object sender, EventArgs e)
		{

		}

		private void mainMenu1_MenuActivate(object sender, EventArgs e)
		{
			// Hotkeys stay off while the menu is open. The deactivate handler below turns them
			// back on, so the two must stay paired.
			this._hotKeys.DisableHotkeys();
		}

		private void mainMenu1_MenuDeactivate(object sender, EventArgs e)
		{
			this._hotKeys.EnableHotkeys();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer components are disposed only when disposing is true, and base.Dispose runs
			// in both cases.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
