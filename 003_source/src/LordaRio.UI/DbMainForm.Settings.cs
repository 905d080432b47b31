/*
 * Routes mouse input, window events, persisted user settings and splitter layout for the main
 * database form. PreFilterMessage sees wheel and left-click messages before normal dispatch. It
 * redirects wheel input to the control under the cursor and closes the advanced search panel on
 * outside clicks. LoadSettings reads user and option resources into the menu checks and the shared
 * _controller, and SaveSettings writes the same keys back. The click handlers and the Set* helpers
 * keep the _controller values and their menu check marks in step, reopening the current file when
 * a connected session depends on the changed value.
 */
using System;
using System.Security;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using Microsoft.API;
using System.Drawing;
using LordaRio.Resources;
using LordaRio.UI.UserControls;
using LordaRio.UI.Controls;
using LordaRio.UI.Common;
using System.Diagnostics;
using UiCommon.src;
using UGState = LordaRio.ServiceClasses.State;
using UGPreviewTab = LordaRio.UI.UserControls.UGPreviewTab;

namespace LordaRio.UI
{
  public partial class DbMainForm : Form, IMessageFilter, IContainer, IAutoUpdateMainForm
  {
    #region FilterScroll events and methods
    /// <summary>
    /// Message filter hook: returning true consumes the message, and false lets WinForms dispatch
    /// it normally. A wheel message is forwarded to the window under the cursor instead of the
    /// focused control, so hovering is enough to scroll. Every exception is logged and swallowed,
    /// so input handling keeps running after a failure.
    /// </summary>
    public bool PreFilterMessage(ref System.Windows.Forms.Message m)
    {
      try
      {
          // WM_MOUSEWHEEL
          if (m.Msg == 0x020A)
          {
              // For the wheel message LParam packs the screen X in the low word and Y in the high
              // word, which the Point(int) constructor splits back out.
              Point pos = new Point(m.LParam.ToInt32());
              IntPtr childWnd = Win32.WindowFromPoint(pos);
              // Only windows that map to a WinForms control, directly or as a child handle, are
              // redirected; other windows get the default handling.
              if (childWnd != IntPtr.Zero && (Control.FromHandle(childWnd) != null || Control.FromChildHandle(childWnd) != null))
              {
                  // Horizontal scrolling is used when Shift is held, or when the cursor is over a
                  // UGWebBrowser whose content needs no vertical scrollbar, so the wheel has
                  // nothing to scroll vertically.
                  if (Control.ModifierKeys == Keys.Shift || (Control.FromHandle(childWnd) == null && Control.FromChildHandle(childWnd).GetType() == typeof(LordaRio.UI.Common.UGWebBrowser) && !(WebBrowserVScrollVisible(Control.FromChildHandle(childWnd)))))
                  {
                      int WPar = 0;
                      // The wheel delta sits in the high word of WParam, so a negative int means a
                      // negative delta (toward the user). For example, delta -120 gives WPar 1,
                      // which scrolls right; a positive delta gives 0, which scrolls left.
                      if (m.WParam.ToInt32() < 0) WPar = 1;

                      Control c = Control.FromChildHandle(childWnd);

                      // The preview tab is three parents above the browser control; each level is
                      // checked so a shallower hierarchy is skipped without throwing.
                      if (c.Parent != null && c.Parent.Parent != null && c.Parent.Parent.Parent != null)
                      {
                          UGPreviewTab tab = c.Parent.Parent.Parent as UGPreviewTab;
                          // Horizontal scroll is sent only while the tab shows a node preview. It
                          // is sent twice to move two steps per wheel notch. The wheel message
                          // itself is still forwarded below.
                          if (tab != null && tab.LastPreviewIsNode)
                          {
                              Win32.SendMessage(childWnd, Win32.WM_HSCROLL, (IntPtr)WPar, IntPtr.Zero);
                              Win32.SendMessage(childWnd, Win32.WM_HSCROLL, (IntPtr)WPar, IntPtr.Zero);
                          }
                      }
                  }

                  // The exact control for the handle is preferred, then the control that contains
                  // it.
                  Control ctrl = (Control.FromHandle(childWnd) ?? Control.FromChildHandle(childWnd));
                  
                  if (ctrl != null) {
                      var h = ControlIsPreviewHeader(ctrl);
                      // When the cursor is anywhere inside a UGItemPreview with a visible vertical
                      // scrollbar, the scrollbar gets the wheel message, so the header scrolls as
                      // a whole.
                      if (h != null && h.VerticalScrollBar.Visible)
                      {
                          Win32.SendMessage(h.VerticalScrollBar.Handle, m.Msg, m.WParam, m.LParam);
                          return true;
                      }
                  }
                  // Fallback: the window under the cursor handles the wheel itself, and the
                  // original message is consumed so the focused control does not scroll as well.
                  Win32.SendMessage(childWnd, m.Msg, m.WParam, m.LParam);
                  return true;
              }
          }

          if (m.Msg == Win32.WM_LBUTTONDOWN)
          {
              try
              {
                  // Only clicks while this form is active matter; with no controller the check is
                  // skipped.
                  if (this == ActiveForm && _controller != null)
                  {
                      object rezult = _controller.Request(UGCommand.GetSearchQueryFocus, null, "");
                      bool isSearchQueryFocused = false;
                      if (rezult != null)
                      {
                          isSearchQueryFocused = (bool)rezult; 
                      }

                      object rezult1 = _controller.Request(UGCommand.GetComboBoxContainsMouse, null, "");
                      bool ugcomboboxContainsMouse = false;
                      if (rezult1 != null) ugcomboboxContainsMouse = (bool)rezult1;

                      // The advanced search panel stays open only when the search query has focus
                      // and the mouse is over the combo box; any other click closes it. A null
                      // reply from the controller counts as false.
                      if ((!isSearchQueryFocused) || (!ugcomboboxContainsMouse))
                      {
                          Logger.Log(LogType.Default, string.Format("[mainform]WndProc WM_LBUTTONDOWN isSearchQueryFocused={0}; ugcomboboxContainsMouse={1}", isSearchQueryFocused, ugcomboboxContainsMouse), false);
                          _controller.Notify(UGCommand.HideAdvancedSearch, null);
                      }
                  }
              }
              catch (Exception ex1)
              {
                  Log(LogType.FileAndConsole, "PreFilterMessage WM_LBUTTONDOWN Error: " + ex1.Message + " " + ex1.StackTrace);
              }
          }
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "PreFilterMessage Error: " + ex.Message + " " + ex.StackTrace);
      }
      // Messages that were not consumed, including every left click, continue to their target.
      return false;
    }

    /// <summary>
    /// Walks up the Parent chain until it finds a control whose exact runtime type is UGItemPreview
    /// (subclasses do not match). Returns null at the top of the chain or on any exception.
    /// </summary>
    private UGItemPreview ControlIsPreviewHeader(Control ctrl)
    {
      try
      {
        if (ctrl.GetType() == typeof(UGItemPreview))
        {
          return (UGItemPreview)ctrl;
        }
        else if (ctrl.Parent != null)
        {
          return ControlIsPreviewHeader(ctrl.Parent);
        }
      }
      catch
      {
        return null;
      }
      return null;
    }

    /// <summary>
    /// Compares the page's scroll height, plus room for a horizontal scrollbar, with the visible
    /// window height. For example, content 900 plus a 17 px bar is 917, which is more than a window
    /// of 800, so it returns true.
    /// </summary>
    private bool WebBrowserVScrollVisible(Control ctrl)
    {
      try
      {
        // When CheckServerCoreOs returns true the document is not measured and the method returns
        // false.
        if (!CommonUtils.CheckServerCoreOs())
        {
            LordaRio.UI.Common.UGWebBrowser wb = (LordaRio.UI.Common.UGWebBrowser)ctrl;
            int h = wb.Document.Body.ScrollRectangle.Height + SystemInformation.HorizontalScrollBarHeight;
            int hh = wb.Document.Window.Size.Height;
            if (h > hh)
              return true;
        }
      }
      catch
      {
        // A failed measurement counts as a visible scrollbar, so PreFilterMessage does not switch
        // to horizontal scrolling.
        return true;
      }
      return false;
    }
    #endregion FilterScroll events and methods

    /// <summary>
    /// The implementation of necessary interface for export/import from/to files dialogs
    /// </summary>
    public int GetActivePageIndex() { return MainTabControl.SelectedIndex;  }

    #region mainframe_events
    
    /// <summary>
    /// Runs each time the form gains focus: it re-enables hot keys, lets the progress dialog
    /// activate and restarts the demo timer. The MainFormDeactivate, DisableHotkeys and
    /// StopDemoTimer steps in MainFrame_Deactivate undo these.
    /// </summary>
    private void MainFrame_Activated(object sender, EventArgs e)
    {
      try
      {
        _controller.Notify(UGCommand.MainFormActivated, null);
        //hot keys enabling
        if (ActiveForm != null) _hotKeys.EnableHotkeys();

        // NeedActivate is set true here and false on deactivation, tracking whether the main form
        // currently has focus.
        if (_progressDialog != null)
          _progressDialog.NeedActivate = true;

        if (_controller != null)
        {
          _controller.Notify(UGCommand.StartDemoTimer, null);
          object rezult = _controller.Request(UGCommand.GetSearchQueryFocus, null);
          bool isSearchQueryFocused = false;
          if (rezult != null)
            isSearchQueryFocused = (bool)rezult;

          object rezult1 = _controller.Request(UGCommand.GetComboBoxContainsMouse, null);
          bool ugcomboboxContainsMouse = false;
          if (rezult1 != null)
            ugcomboboxContainsMouse = (bool)rezult1;

          // On activation the advanced search panel is closed only when an item is selected on a
          // live connection, using the same focus/combo rule as a left click.
          if ((_controller.CurrentState == UGState.ItemSelected) && _controller.Client.IsConnected)
          {
            if ((!isSearchQueryFocused) || (!ugcomboboxContainsMouse))
              _controller.Notify(UGCommand.HideAdvancedSearch, null);
          }
        }
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "Activated Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Mirror of MainFrame_Activated; each step is null-guarded so it can run while the form is
    /// still being built or torn down.
    /// </summary>
    private void MainFrame_Deactivate(object sender, EventArgs e)
    {
      try
      {
        if (_controller != null)
          _controller.Notify(UGCommand.MainFormDeactivate, null);

        //hot keys enabling
        if (_hotKeys != null) _hotKeys.DisableHotkeys();

        if (_progressDialog != null) 
          _progressDialog.NeedActivate = false;

        if (_controller != null)
          _controller.Notify(UGCommand.StopDemoTimer,null);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "Deactivate Error: " + ex.Message+" "+ex.StackTrace);
      }
    }

    /// <summary>
    /// Repaints the splitter panel and re-enables hot keys on every resize except minimizing.
    /// </summary>
    private void MainFrame_Resize(object sender, EventArgs e)
    {
      try
      {
        splitPanel.Refresh();
        if (_hotKeys != null && WindowState != FormWindowState.Minimized)
        {
          _hotKeys.EnableHotkeys();
        }

        //if mainform is restoring from maximize state to the normal state then check up the visibility of hscroll on lists in both "root" nodes (Destination and Source)
        if ((_previouseFormWindowState == FormWindowState.Maximized) && (WindowState != FormWindowState.Maximized))
        {
          UGWorkspace acctiveWPdest = GetActivePageWorkspace();
          if (acctiveWPdest != null)
            CheckListViewHScroll(acctiveWPdest.ListControl.ItemList);

          //always check the Destination list
          CheckListViewHScroll(workspaceDestination.ListControl.ItemList);
        }
        // Recorded after the checks so the next resize compares with this one.
        _previouseFormWindowState = WindowState;
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "Resize Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// Hides the horizontal scrollbar when the scroll range fits in one page. For example, nMax 300
    /// and nPage 400 hides it, while nMax 500 keeps it. Nothing happens when the scroll info cannot
    /// be read.
    /// </summary>
    private void CheckListViewHScroll(ListView listView)
    {
        try
        {
            Win32.SCROLLINFO a = new Win32.SCROLLINFO();
            if (Win32.GetHScrollInfo(listView, ref a))
            {
                if (a.nMax < (long)a.nPage)
                {
                    Win32.ShowScrollBar(listView.Handle, (int)Win32.ScrollBarDirection.SB_HORZ, false);
                }
            }
        }
        catch (Exception ex)
        {
            Log(LogType.FileAndConsole, "CheckListControlHScroll Error: " + ex.Message + " " + ex.StackTrace);
        }
    }

    #region FilterScroll

    /// <summary>
    /// p is in screen coordinates. Only a direct child of the form that is a UGContainer gets the
    /// context scroll, with p still in screen coordinates; a point over a deeper control resolves
    /// to its top-level child.
    /// </summary>
    private void PerformContextScroll(Point p, int delta)
    {
      Control c = this.GetChildAtPoint(this.PointToClient(p));
      if (c == null) return;
      UGContainer container = c as UGContainer;
      if (container != null)
      {
        container.PerformContextScroll(p, delta);
      }
    }
    #endregion

    /// <summary>
    /// The product flag is checked first; ReloadCurrentFile then also requires the menu item to be
    /// enabled.
    /// </summary>
    private void mReloadFile_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ProductManager.CanReloadFile)
          return;
        ReloadCurrentFile();
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mReloadFile_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void ReloadCurrentFile()
    {
      Log(LogType.FileOnly, "ReloadCurrentFile");
      if (mReloadFile.Enabled)
      {
        // Reloads the current file with the last logs folder; the false flag is passed through to
        // the controller's ReloadFile handling.
        _controller.Notify(UGCommand.ReloadFile, new ReloadFileArgs(_controller.FileName, false, _controller.LastLogsFolderName));
      }
    }

    private void mShowProgressDialog_Click(object sender, EventArgs e)
    {
      try
      {
        Log(LogType.FileOnly, "ShowProgressDialog");
        // The requested state is the opposite of the current check mark; this handler does not
        // change Checked itself.
        _controller.Notify(UGCommand.EnableProgressDialog, !mShowProgressDialog.Checked);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowProgressDialog_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void mShowFilterPanel_Click(object sender, EventArgs e)
    {
      try
      {
        ShowFilterPanel();
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowFilterPanel_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void ShowFilterPanel()
    {
        // Acts on whichever list control is current when the menu is clicked.
        GetCurrentListControl().ShowFilterPanel();
    }

    private void mShowNotificationPanel_Click(object sender, EventArgs e)
    {
      try
      {
        Log(LogType.FileOnly, "ShowNotificationPanel");
        // As with the progress dialog, the controller gets the opposite of the current check and
        // the handler leaves the check mark alone.
        _controller.Notify(UGCommand.EnableNotificationPanel, !mShowNotificationPanel.Checked);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowNotificationPanel_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }    

    #endregion mainframe_events

    #region Settings
    /// <summary>
    /// Writes each persisted preference under its key in the user resources; LoadSettings reads the
    /// same keys. Flags are stored as "0" or "1" through Convert.ToInt32, and enums are stored by
    /// their integer value.
    /// </summary>
    private void SaveSettings()
    {
      ProductManager.SetUserResource("ShowProgressDialog", String.Format("{0}", Convert.ToInt32(mShowProgressDialog.Checked)));
      ProductManager.SetUserResource("ShowNotificationPanel", String.Format("{0}", Convert.ToInt32(mShowNotificationPanel.Checked)));
      ProductManager.SetUserResource("PSTEncodingUnicode", String.Format("{0}", Convert.ToInt32(PSTUnicode.Checked)));
      ProductManager.SetUserResource("Language", XmlManager.CurrentLanguage);
      // Mode None is never written, so an earlier saved mode survives.
      if (_controller.ShowDeletedItems != UGController.ShowDeletedItemsMode.None)
        ProductManager.SetUserResource("ShowDeletedItems", Convert.ToInt32(_controller.ShowDeletedItems).ToString());
      ProductManager.SetUserResource("TimeZone", Convert.ToInt32(_controller.TimeZone).ToString());
      ProductManager.SetUserResource("ItemsOnPage", _controller.ItemsOnPage.ToString());
      // Stores the inverse of the Allow Connections check, matching CheckInjectionMode, which
      // reads User/ExportMode back as the inverse.
      ProductManager.SetUserResource("ExportMode", String.Format("{0}", Convert.ToInt32(!mAllowConnections.Checked)));
      if (_controller.ShowRestorePrefixMenuItem)
        ProductManager.SetUserResource("RestorePrefix", Convert.ToInt32(_controller.RestorePrefixSelectedMenuItem).ToString());

      // SavePassword is written when it is on now or was stored as 1. So turning it off overwrites
      // a stored 1 with 0, but a key that was never set is not created while the option stays off.
      if (CommonUtils.SavePasswordWhenConnecting||
          Convert.ToBoolean(Convert.ToInt32(ProductManager.ReadResourceDefault("User/SavePassword", "0"))))
          ProductManager.SetUserResource("SavePassword", 
              String.Format("{0}", Convert.ToInt32(CommonUtils.SavePasswordWhenConnecting)));

      // These three flags are stored as bool text ("True"/"False") and are written only when the
      // product shows their menu items.
      if (ProductManager.ShowIncompleteMessagesMenu)
        ProductManager.SetUserResource("ShowIncompleteMessages", _controller.ShowIncompleteMessages.ToString());

      // search by attachments menu item
      if(ProductManager.ShowSearchByAttachmentsMenu)
        ProductManager.SetUserResource("SearchByAttachmentsEnabled", _controller.SearchByAttachmentsEnabled.ToString());

      // extended search menu item
      if (ProductManager.ShowExtendedSearchMenu)
        ProductManager.SetUserResource("ExtendedSearchEnabled", _controller.ExtendedSearchEnabled.ToString());
    }

    /// <summary>
    /// Restores preferences into menu checks and _controller. A default value is passed wherever a
    /// key may be missing. SetMenuItemsByProduct runs last so product rules can override the
    /// restored menu state.
    /// </summary>
    private void LoadSettings()
    {
      mShowProgressDialog.Checked = ProductManager.ConvertResourceStringToBoolean(ProductManager.ReadResourceDefault("User/ShowProgressDialog", "1"));
      if (CheckShowDeletedItemsMenu())
      {
        this._controller.ShowDeletedItems =
          (UGController.ShowDeletedItemsMode)Convert.ToInt32(ProductManager.ReadResourceDefault("User/ShowDeletedItems", "0"));
        // Saved modes are normalised on load: None becomes NonDeletedOnly and DeletedOnly becomes
        // Both, so a session never starts showing only deleted items.
        switch (this._controller.ShowDeletedItems)
        {
          case UGController.ShowDeletedItemsMode.None:
            this._controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.NonDeletedOnly;
            break;
          case UGController.ShowDeletedItemsMode.DeletedOnly:
            this._controller.ShowDeletedItems = UGController.ShowDeletedItemsMode.Both;
            break;
        }
        SetShowDeletedItemsMenuChecks(_controller.ShowDeletedItems);
      }
      this._controller.TimeZone = (UGController.TimeZones)Convert.ToInt32(ProductManager.ReadResourceDefault("User/TimeZone", "0"));
      SetMenuTimeZoneChecks(this._controller.TimeZone);
      mShowNotificationPanel.Checked = ProductManager.CheckBooleanResource("User/ShowNotificationPanel");
      PSTUnicode.Checked = ProductManager.ConvertResourceStringToBoolean(ProductManager.ReadResourceDefault("User/PSTEncodingUnicode", "1"));
      PSTAnsi.Checked = !PSTUnicode.Checked;
      // Encoding code 2 means Unicode and 1 means ANSI, the same codes the PSTUnicode and PSTAnsi
      // click handlers set.
      this._controller.PstEncoding = PSTUnicode.Checked ? (byte)2 : (byte)1;
      string val = ProductManager.ReadResourceDefault("User/ItemsOnPage", "100");
      int iVal;
      int.TryParse(val, out iVal);
      // A parse failure leaves iVal at 0, which falls back to 100. Values are capped at
      // MaxMessagesOnPage: "500" with a cap of 300 gives 300, and "-5" gives 100.
      _controller.ItemsOnPage = iVal > 0 ? Math.Min(iVal, _controller.MaxMessagesOnPage) : 100;
      // CheckInjectionMode sets StandardExportMode and menu availability before SetExportMode
      // applies the export mode.
      CheckInjectionMode();
      SetExportMode();
      
      //restore prefix mode
      int rstRestorePrefix = -1;
      // -1 marks "no saved choice", and a value that cannot be converted also stays -1.
      try { rstRestorePrefix = Convert.ToInt32(ProductManager.ReadResourceDefault("User/RestorePrefix", "-1")); } catch { }
      if (_controller.ShowRestorePrefixMenuItem && rstRestorePrefix != -1)
        _controller.RestorePrefixSelectedMenuItem = (RestorePrefixMod)rstRestorePrefix;
      else
      {
        // Without a saved user choice, the option text is lower-cased and compared with the
        // controller's three prefix names. If none match, the controller's current value is kept.
        var mod = ProductManager.ReadResourceDefault("Options/RestorePrefixMode", "").ToLower();
        if (mod == _controller.RestorePrefixInjection)
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Injection;
        else if (mod == _controller.RestorePrefixPst)
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Pst;
        else if (mod == _controller.RestorePrefixBoth)
          _controller.RestorePrefixSelectedMenuItem = RestorePrefixMod.Both;
      }
      SetRestorePrefixMenuChecks(_controller.RestorePrefixSelectedMenuItem);
      // Restored after the SaveSettings guard has kept or overwritten this key.
      CommonUtils.SavePasswordWhenConnecting = ProductManager.CheckBooleanResource("User/SavePassword");


      ReloadRecentFiles("");

      // The update menu appears only when auto updates are enabled for the product and the update
      // file exists.
      mUpdateOptions.Available = ProductManager.AutoUpdatesEnable && AutoUpdateCommonResources.UpdateFileExists;
      
      string enableUpdateFromUser = "true";
      enableUpdateFromUser = ProductManager.ReadResourceDefault("User/AutoUpdateEnable", enableUpdateFromUser);
      // Auto-update and automatic install both default to "true" when the user keys are missing.
      _autoUpdateEnable = ProductManager.ConvertResourceStringToBoolean(enableUpdateFromUser);
      ChangeUpdateMenusStates(false);

      string enable = "true";
      enable = ProductManager.ReadResourceDefault("User/UpdateAutomatically", enable);      
      mUpdateAutomatically.CheckState = ProductManager.ConvertResourceStringToBoolean(enable) ? CheckState.Checked : CheckState.Unchecked;
      
      SetCheckForUpdateState();


      // show incomplete messages menu item
      if(ProductManager.ShowIncompleteMessagesMenu)
      {
          // The "notset" sentinel tells a missing key apart from a stored false, so the product
          // default from Options applies only when the user never chose.
          string keyNotSet = "notset";

          string userChoiceInXML = ProductManager.ReadResourceDefault("User/ShowIncompleteMessages", keyNotSet);
          bool shemController = false;
          if (userChoiceInXML == keyNotSet)
          {
              shemController = ProductManager.CheckBooleanResource("Options/ShowIncompleteMessagesByDefault");
              SetIncompleteMessagesChecks(shemController);
          }
          else
          {
              shemController = ProductManager.ConvertResourceStringToBoolean(userChoiceInXML);
              SetIncompleteMessagesChecks(shemController);
          }
        _controller.ShowIncompleteMessages = shemController;
      }
      else
      {
        // Each optional feature is forced off when its menu is hidden, so a stale user value
        // cannot enable it.
        _controller.ShowIncompleteMessages = false;
      }

      // search by attachments
      if(ProductManager.ShowSearchByAttachmentsMenu)
      {
          string userSbaeValueInXml = ProductManager.ReadResourceDefault("User/SearchByAttachmentsEnabled", "notset");
          
          if (userSbaeValueInXml != "notset")
          {
              bool boolSbaeValue = ProductManager.ConvertResourceStringToBoolean(userSbaeValueInXml);
              mSearchByAttachments.Checked = boolSbaeValue;
              _controller.SearchByAttachmentsEnabled = boolSbaeValue;
          }
          else
          {
              // With no stored value the product default drives both the menu check and the
              // controller.
              mSearchByAttachments.Checked = ProductManager.SearchByAttachmentsMenuDefaultValue;
              _controller.SearchByAttachmentsEnabled = ProductManager.SearchByAttachmentsMenuDefaultValue;
          }
      }
      else
      {
        _controller.SearchByAttachmentsEnabled = false;
      }

      // extended search
      if (ProductManager.ShowExtendedSearchMenu)
      {
          string strExtendedSearchEnabled =
              ProductManager.ReadResourceDefault("User/ExtendedSearchEnabled", "notset");

          if (strExtendedSearchEnabled != "notset")
          {
              bool boolExtendedSearchEnabled =
                  ProductManager.ConvertResourceStringToBoolean(strExtendedSearchEnabled);

              mExtendedSearch.Checked = boolExtendedSearchEnabled;
              _controller.ExtendedSearchEnabled = boolExtendedSearchEnabled;
          }
          else
              _controller.ExtendedSearchEnabled = mExtendedSearch.Checked;
      }
      else
      {
          _controller.ExtendedSearchEnabled = false;  
      }

      SetMenuItemsByProduct();
    }

    /// <summary>
    /// Picks the injection-mode option from whichever DLL set is initialised. "All" lets the user
    /// choose through the Allow Connections item, "Standard" forces standard export and hides the
    /// related menus, and any other value forces non-standard export.
    /// </summary>
    private void CheckInjectionMode()
    {
      var oldExportMode = _controller.StandardExportMode;
      bool dllInited = (UGController.IsEdbDllInited && UGController.UsePelnerixDlls) || (UGController.IsOlrDllInited && UGController.UseOlrDlls);
      var injectionMode = dllInited ? ProductManager.ReadResourceDefault("Options/EsInjectionMode", DirectInjectionModeAll)
          : ProductManager.ReadResourceDefault("Options/SqlInjectionMode", DirectInjectionModeAll);
      if (injectionMode == DirectInjectionModeAll)
      {
        mAllowConnections.Checked = !ProductManager.CheckBooleanResource("User/ExportMode");
        _controller.StandardExportMode = !mAllowConnections.Checked;
        mShowRemoveFolderWarning.Available = dllInited;
        // Extended search and attachment search are offered only when the product shows them and a
        // DLL set is initialised.
        mExtendedSearch.Available = ProductManager.ShowExtendedSearchMenu ? dllInited : false;
        mSearchByAttachments.Available = ProductManager.ShowSearchByAttachmentsMenu ? dllInited : false;
      }
      else
      {
        mAllowConnections.Available = false;
        if (injectionMode == DirectInjectionModeStandard)
        {
          mShowMailboxMismatchWarning.Available = false;
          mShowRemoveFolderWarning.Available = false;
          mExtendedSearch.Available = false;
          mSearchByAttachments.Available = ProductManager.ShowSearchByAttachmentsMenu ? dllInited : false;
          _controller.StandardExportMode = true;
        }
        else
        {
          _controller.StandardExportMode = false;
          mShowRemoveFolderWarning.Available = dllInited;
          mExtendedSearch.Available = ProductManager.ShowExtendedSearchMenu ? dllInited : false;
          mSearchByAttachments.Available = ProductManager.ShowSearchByAttachmentsMenu ? dllInited : false;
        }
      }

      // SetExportMode is called here only when the mode actually changed.
      if (oldExportMode != _controller.StandardExportMode)
        SetExportMode();
      Log(LogType.FileOnly, "CheckInjectionMode. StandardExportMode: " + _controller.StandardExportMode);
    }

    private void PSTUnicode_Click(object sender, EventArgs e)
    {
      try
      {
        // Clicking the item that is already checked does nothing; the two encoding items are kept
        // mutually exclusive.
        if (PSTUnicode.Checked) return;
        Log(LogType.FileOnly, "PSTUnicode");
        _controller.PstEncoding = 2;
        PSTUnicode.Checked = true;
        PSTAnsi.Checked = false;
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "PSTUnicode_Click_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void PSTAnsi_Click(object sender, EventArgs e)
    {
      try
      {
        // Same pattern as PSTUnicode_Click, with encoding code 1.
        if (PSTAnsi.Checked) return;
        Log(LogType.FileOnly, "PSTAnsi");
        _controller.PstEncoding = 1;
        PSTUnicode.Checked = false;
        PSTAnsi.Checked = true;
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "PSTAnsi_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void mShowOnlyNonDeleted_Click(object sender, EventArgs e)
    {
      try
      {
        // Each of the three deleted-items handlers ignores a click on the mode that is already
        // active.
        if (_controller.ShowDeletedItems == UGController.ShowDeletedItemsMode.NonDeletedOnly) return;
        SetShowDeletedItemsMod(UGController.ShowDeletedItemsMode.NonDeletedOnly);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowOnlyNonDeleted_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void mShowOnlyDeleted_Click(object sender, EventArgs e)
    {
      try
      {
        if (_controller.ShowDeletedItems == UGController.ShowDeletedItemsMode.DeletedOnly) return;
        SetShowDeletedItemsMod(UGController.ShowDeletedItemsMode.DeletedOnly);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowOnlyDeleted_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void mShowBoth_Click(object sender, EventArgs e)
    {
      try
      {
        if (_controller.ShowDeletedItems == UGController.ShowDeletedItemsMode.Both) return;
        SetShowDeletedItemsMod(UGController.ShowDeletedItemsMode.Both);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mShowBoth_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// While a file is loaded and parsing was not cancelled, a mode change needs confirmation and
    /// reopens the file from cache. If the reopen fails the old mode is restored, and the menu
    /// checks always show the mode that ends up in effect.
    /// </summary>
    private void SetShowDeletedItemsMod(UGController.ShowDeletedItemsMode mode)
    {
      if (_controller.Client.IsConnected && _controller.ParseCanceled == false)
      {
        DialogResult rezult = _controller.ShowYesNoDialog(Dialogs.DeletedItemsDialogText,
          LordaRio.Resources.Common.WarningDialogTitle, this.Icon, SystemIcons.Question, this);
        if (rezult == DialogResult.No)
          return;
        UGController.ShowDeletedItemsMode oldmode = _controller.ShowDeletedItems;
        _controller.ShowDeletedItems = mode;
        ServiceButtons.OpenFileParams Params = new ServiceButtons.OpenFileParams()
          {
            FileName = _controller.FileName,
            UseCache = true,
            ShowDeletedItemsMode = _controller.ShowDeletedItems,
            TimeZone = _controller.TimeZone,
            CheckNetwork = true,
            LogsPath = _controller.LastLogsFolderName
          };
        if (serviceButtons1.OpenFile(Params) == false)
        {
          _controller.ShowDeletedItems = oldmode;
        }
        
        SetShowDeletedItemsMenuChecks(_controller.ShowDeletedItems);
      }
      else
      {
        // With no live session the mode is only stored and applies to the next open.
        _controller.ShowDeletedItems = mode;
        SetShowDeletedItemsMenuChecks(_controller.ShowDeletedItems);
      }
    }

    private void mTimeLocal_Click(object sender, EventArgs e)
    {
      try
      {
        if (_controller.TimeZone == UGController.TimeZones.Local)
          return;
        SetControllerTimeZone(UGController.TimeZones.Local);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mTimeLocal_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    private void mTimeGmt_Click(object sender, EventArgs e)
    {
      try
      {
        if (_controller.TimeZone == UGController.TimeZones.Gmt)
          return;
        SetControllerTimeZone(UGController.TimeZones.Gmt);
      }
      catch (Exception ex)
      {
        Log(LogType.FileAndConsole, "mTimeGmt_Click Error: " + ex.Message + " " + ex.StackTrace);
      }
    }

    /// <summary>
    /// While a file is loaded and parsing was not cancelled, a time zone change asks first and
    /// reopens the file to redisplay dates. When IsSqlDllInited is true the change applies without
    /// a prompt or reopen.
    /// </summary>
    private void SetControllerTimeZone(UGController.TimeZones timeZone)
    {
      if (_controller.Client.IsConnected && !_controller.ParseCanceled && !UGController.IsSqlDllInited)
      {
        var res = _controller.ShowYesNoDialog(ProductManager.ReadResource("App/Strings/DialogForms/TimeZoneSwitchWarning"),
                      LordaRio.Resources.Common.WarningDialogTitle, this.Icon, SystemIcons.Question, this);
        if (res == DialogResult.No)
          return;
        _controller.TimeZone = timeZone;
        // Injectors get true for Local time and false for GMT.
        _controller.SetInjectorsTimeZone(_controller.TimeZone == UGController.TimeZones.Local);
        SetMenuTimeZoneChecks(timeZone);
        serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
      }
      else
      {
        _controller.TimeZone = timeZone;
        _controller.SetInjectorsTimeZone(_controller.TimeZone == UGController.TimeZones.Local);
        SetMenuTimeZoneChecks(timeZone);
      }
    }

    private void SetMenuTimeZoneChecks(UGController.TimeZones timeZone)
    {
      // A time zone other than Local or Gmt leaves both checks unchanged.
      switch (timeZone)
      {
        case UGController.TimeZones.Local:
          mTimeLocal.Checked = true;
          mTimeGmt.Checked = false;
          break;
        case UGController.TimeZones.Gmt:
          mTimeGmt.Checked = true;
          mTimeLocal.Checked = false;
          break;
      }
    }

    #endregion Settings

    /// <summary>
    /// Keeps the left pane wide enough for the main tree pane, two splitter widths and the split
    /// panel. For example, 200 + 2*4 + 10 gives a minimum of 218 px.
    /// </summary>
    void splitDBs_SplitterMoving(object sender, SplitterCancelEventArgs e)
    {
      splitDBs.Panel1MinSize = 
        workspaceMain.TreeSplitter.Panel1.Width + 2 * workspaceMain.TreeSplitter.SplitterWidth +
        splitPanel.Width;
      serviceButtons1.Notification(UGCommand.SplitterMoving, e.SplitX);
      ChangeShowConnectionButtonLocation(workspaceDestination.TreeSplitter.SplitterDistance);
    }

    void splitDBs_SplitterMoved(object sender, SplitterEventArgs e)
    {
      // When the Destination tree's list pane is collapsed, the tree pane is stretched to fill the
      // right pane.
      if (workspaceDestination.TreeSplitter.Panel2Collapsed && 
        workspaceDestination.TreeSplitter.Panel1.Width != splitDBs.Panel2.Width)
        workspaceDestination.TreeSplitter.SplitterDistance = splitDBs.Panel2.Width;
      ChangeShowConnectionButtonLocation(workspaceDestination.TreeSplitter.SplitterDistance);
    }

    void splitDBs_SizeChanged(object sender, EventArgs e)
    {
      // A size change notifies the service buttons like a splitter move, using the current
      // splitter distance.
      serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
      ChangeShowConnectionButtonLocation(workspaceDestination.TreeSplitter.SplitterDistance);
    }

    void splitPanel_LocationChanged(object sender, EventArgs e)
    {
      // The border panel follows the split panel horizontally and sits 2 px above the bottom of
      // the service buttons.
      borderPanel.Location = new Point(splitPanel.Location.X, serviceButtons1.Size.Height - 2);
    }

    void saveToES_Click(object sender, EventArgs e)
    {
      serviceButtons1.SaveToEs();
    }

    void openES_SelectItemClicked(object sender, EventArgs e)
    {
      // The menu item's Tag must hold a ConnectInfo; the source node is selected in the
      // Destination tree before that tree gets focus.
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      _controller.Notify(UGCommand.SelectNode, ((ConnectInfo)item.Tag).MainSourceNode, ControlOwned.Destination.ToString());
      _controller.Notify(UGCommand.FocusTree, null, ControlOwned.Destination.ToString());
    }
  }
}
