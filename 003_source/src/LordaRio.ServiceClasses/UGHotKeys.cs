/*
 * Registers global hotkeys for one window through user32 RegisterHotKey. Each registration uses an
 * id derived from WM_USER, which Windows hands back to that window in WM_HOTKEY when the
 * combination is pressed. AddHotkey registers a key at once and records its id, modifier and key
 * code in _hotkeyList; DisableHotkeys and EnableHotkeys later unregister and re-register
 * everything recorded. InitializeHotKeys fills the list with the fixed set, SetPreviewHotkey adds
 * Alt-based preview keys at run time, and UnregisterPreviewHotkeys releases those by id. The
 * boolean results of the user32 calls are ignored throughout.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace LordaRio.ServiceClasses
{
    public class UGHotKeys
    {
        #region Constants

        /// <summary>
        /// WM_USER is 0x0400 (1024), so every id below is 1024 plus an offset, e.g. UG_HOTOPEN =
        /// 1133. Ids must stay distinct because the window and UnregisterHotKey identify keys only
        /// by id.
        /// </summary>
        private const int WM_USER = 0x0400;

        /// <summary>
        /// Modifier flags for RegisterHotKey; MOD_CONTROL_SHIFT 0x6 is MOD_CONTROL (2) combined
        /// with MOD_SHIFT (4).
        /// </summary>
        public const int MOD_ALT = 0x0001;
        public const int MOD_CONTROL = 0x0002;
        public const int MOD_CONTROL_SHIFT = 0x6;
        /// <summary>
        /// Virtual-key codes of the arrow keys, used with Alt for the page navigation ids.
        /// </summary>
        private const int VK_LEFT = 0x25;
        private const int VK_UP = 0x26;
        private const int VK_RIGHT = 0x27;
        private const int VK_DOWN = 0x28;

        public const int UG_HOTBROWSE = WM_USER + 100;

        //for list items
        public const int UG_HOTITEMLIST = WM_USER + 102;

        //for preview
        public const int UG_HOTDATAGRIG = WM_USER + 103;
        public const int UG_HOTHTML = WM_USER + 104;
        public const int UG_HOTTEXT = WM_USER + 105;
        public const int UG_HOTRTFA = WM_USER + 106;
        public const int UG_HOTRTFU = WM_USER + 107;
        public const int UG_HOTFILES = WM_USER + 108;
        public const int UG_HOTHEX = WM_USER + 113;
        public const int UG_HOTIMAGE = WM_USER + 122;


        //for menu
        public const int UG_HOTOPEN = WM_USER + 109;
        public const int UG_HOTCANCELOPERATION = WM_USER + 110;
        public const int UG_HOTSAVE = WM_USER + 111;

        //for msview
        public const int UG_HOTMSV_PAGE_FIRST = WM_USER + 121;
        public const int UG_HOTMSV_PAGE_PREV = WM_USER + 119;
        public const int UG_HOTMSV_PAGE_NEXT = WM_USER + 120;
        public const int UG_HOTMSV_PAGE_LAST = WM_USER + 118;
        public const int UG_HOTMSV_REFRESH = WM_USER + 140;
        public const int UG_HOTMSV_ITEMSONPAGE = WM_USER + 141;

        //for exit
        public const int UG_HOTEXIT = WM_USER + 123;

        // Reload file
        public const int UG_HOTRELOADFILE = WM_USER + 124;

        public const int UG_PREVIOUS = WM_USER + 126;
        public const int UG_FILTER = WM_USER + 130;
        public const int UG_OPENES = WM_USER + 131;
        public const int UG_SAVEES = WM_USER + 132;
        public const int UG_STANDARDSAVEES = WM_USER + 133;
        public const int UG_SHOWITEMLISTANDPREVIEW = WM_USER + 135;
        public const int UG_RENAME = WM_USER + 136;
        public const int UG_DELETE = WM_USER + 137;
        public const int UG_SAVEALLATTACHMENTS = WM_USER + 138;
        public const int UG_SAVEATTACHMENTS = WM_USER + 139;
        public const int UG_SWITCHSEARCHMOD = WM_USER + 142;
        public const int UG_OPENSQL = WM_USER + 143;
        public const int UG_FOCUSSEARCH = WM_USER + 144;
        public const int UG_PREVIEWSEARCH = WM_USER + 145;


        /// <summary>
        /// Offsets 48 to 57 equal the character codes of '0' to '9', matching the key codes 0x30 to
        /// 0x39 registered with Ctrl below; the two Tab ids use offsets 9 and 10.
        /// </summary>
        public const int UG_0 = WM_USER + 48;
        public const int UG_1 = WM_USER + 49;
        public const int UG_2 = WM_USER + 50;
        public const int UG_3 = WM_USER + 51;
        public const int UG_4 = WM_USER + 52;
        public const int UG_5 = WM_USER + 53;
        public const int UG_6 = WM_USER + 54;
        public const int UG_7 = WM_USER + 55;
        public const int UG_8 = WM_USER + 56;
        public const int UG_9 = WM_USER + 57;

        public const int UG_Tab = WM_USER + 9;
        public const int UG_Tab_Shift = WM_USER + 10;

        /// <summary>
        /// Plain Keys values, not registered hotkeys; nothing in this class registers them.
        /// </summary>
        public const Keys ShowFilterPanel = Keys.F;

        public const Keys ShowPreviewSearchPanel = Keys.D;

        #endregion

        #region Static members

        /// <summary>
        /// Modifier values kept as mutable statics: 3 is MOD_ALT combined with MOD_CONTROL, 4 is
        /// Shift and 8 is the Windows key.
        /// </summary>
        public static int MOD_CONTROL_ALT = 3;
        public static int MOD_SHIFT = 4;
        public static int MOD_WIN = 8;

        /// <summary>
        /// The two overloads differ only in the type of the key code; both pass a 32-bit value, and
        /// int arguments bind to this one.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vlc);

        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, uint vlc);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #endregion

        private readonly IntPtr _formHandle;

        private readonly List<UGHotKey> _hotkeyList;

        public UGHotKeys(IntPtr frmHandle)
        {
            _formHandle = frmHandle;

            _hotkeyList = new List<UGHotKey>();
        }

        /// <summary>
        /// Key codes are virtual-key codes, which for letters and digits equal their uppercase
        /// character codes: 0x4F is O, so the first call binds Ctrl+O. The same key may appear with
        /// different modifiers, as 0x53 does for Ctrl+S, Alt+S and Ctrl+Shift+S. Each call appends
        /// to _hotkeyList, so calling this method twice records every key twice.
        /// </summary>
        public void InitializeHotKeys()
        {
            AddHotkey(UG_HOTOPEN, MOD_CONTROL, 0x4F);
            AddHotkey(UG_HOTCANCELOPERATION, MOD_CONTROL, 0x4E);
            AddHotkey(UG_HOTSAVE, MOD_CONTROL, 0x53);
            AddHotkey(UG_HOTBROWSE, MOD_ALT, 0x42);
            AddHotkey(UG_HOTEXIT, MOD_ALT, 0x58); //alt + x
            AddHotkey(UG_HOTRELOADFILE, MOD_ALT, 0x52); //alt + r
            AddHotkey(UG_HOTMSV_PAGE_FIRST, MOD_ALT, VK_UP);
            AddHotkey(UG_HOTMSV_PAGE_PREV, MOD_ALT, VK_LEFT);
            AddHotkey(UG_HOTMSV_PAGE_NEXT, MOD_ALT, VK_RIGHT);
            AddHotkey(UG_HOTMSV_PAGE_LAST, MOD_ALT, VK_DOWN);
            AddHotkey(UG_HOTMSV_REFRESH, MOD_ALT, 0x55);
            AddHotkey(UG_HOTMSV_ITEMSONPAGE, MOD_ALT, 0x53);
            AddHotkey(UG_PREVIOUS, MOD_ALT, 0x50);
            AddHotkey(UG_FILTER, MOD_CONTROL, 0x46);
            AddHotkey(UG_0, MOD_CONTROL, 0x30);
            AddHotkey(UG_1, MOD_CONTROL, 0x31);
            AddHotkey(UG_2, MOD_CONTROL, 0x32);
            AddHotkey(UG_3, MOD_CONTROL, 0x33);
            AddHotkey(UG_4, MOD_CONTROL, 0x34);
            AddHotkey(UG_5, MOD_CONTROL, 0x35);
            AddHotkey(UG_6, MOD_CONTROL, 0x36);
            AddHotkey(UG_7, MOD_CONTROL, 0x37);
            AddHotkey(UG_8, MOD_CONTROL, 0x38);
            AddHotkey(UG_9, MOD_CONTROL, 0x39);
            AddHotkey(UG_Tab, MOD_CONTROL, 0x9); //Ctrl + Tab
            AddHotkey(UG_Tab_Shift, MOD_CONTROL_SHIFT, 0x9); //Ctrl + Shift + Tab
            AddHotkey(UG_OPENES, MOD_CONTROL, 0x54);
            AddHotkey(UG_SAVEES, MOD_CONTROL, 0x45);
            AddHotkey(UG_STANDARDSAVEES, MOD_CONTROL, 0x47);
            AddHotkey(UG_SHOWITEMLISTANDPREVIEW, MOD_CONTROL, 0x52); //Ctrl + R
            // Modifier 0 registers F2 (0x71) on its own; since hotkeys are system-wide, unmodified
            // F2 is captured from other applications while this registration lasts.
            AddHotkey(UG_RENAME, 0, 0x71); //F2
            AddHotkey(UG_SAVEALLATTACHMENTS, MOD_CONTROL_SHIFT, 0x41);
            AddHotkey(UG_SAVEATTACHMENTS, MOD_CONTROL_SHIFT, 0x53);
            AddHotkey(UG_SWITCHSEARCHMOD, MOD_CONTROL, 0x4D);
            AddHotkey(UG_OPENSQL, MOD_CONTROL, 0x51);
            AddHotkey(UG_FOCUSSEARCH, MOD_CONTROL_SHIFT, 0x46);
            AddHotkey(UG_PREVIEWSEARCH, MOD_CONTROL, 0x44); //Ctrl + D
        }

        /// <summary>
        /// Re-registers every recorded key with its stored modifier and code; the list itself is
        /// unchanged.
        /// </summary>
        public void EnableHotkeys()
        {
            foreach (UGHotKey key in _hotkeyList)
            {
                RegisterHotKey(_formHandle, key.Id, key.Modifier, key.KeyCode);
            }
        }

        /// <summary>
        /// Works on any window handle and id, independent of the recorded list.
        /// </summary>
        public static void UnRegisterKey(IntPtr frmHandle, int id)
        {
            UnregisterHotKey(frmHandle, id);
        }

        /// <summary>
        /// Releases the registrations but keeps the list, so EnableHotkeys can restore the same
        /// set.
        /// </summary>
        public void DisableHotkeys()
        {
            foreach (UGHotKey key in _hotkeyList)
            {
                UnregisterHotKey(_formHandle, key.Id);
            }
        }

        /// <summary>
        /// Only the eight preview ids are accepted, each bound to Alt plus the given key; any other
        /// id is ignored. Every accepted call registers and appends a new list entry, even for an
        /// id already recorded.
        /// </summary>
        public void SetPreviewHotkey(int ugHotConst, int key)
        {
            switch (ugHotConst)
            {
                case UG_HOTRTFA:
                    {
                        AddHotkey(UG_HOTRTFA, MOD_ALT, key);
                        break;
                    }
                case UG_HOTRTFU:
                    {
                        AddHotkey(UG_HOTRTFU, MOD_ALT, key);
                        break;
                    }
                case UG_HOTHTML:
                    {
                        AddHotkey(UG_HOTHTML, MOD_ALT, key);
                        break;
                    }
                case UG_HOTTEXT:
                    {
                        AddHotkey(UG_HOTTEXT, MOD_ALT, key);
                        break;
                    }
                case UG_HOTDATAGRIG:
                    {
                        AddHotkey(UG_HOTDATAGRIG, MOD_ALT, key);
                        break;
                    }
                case UG_HOTFILES:
                    {
                        AddHotkey(UG_HOTFILES, MOD_ALT, key);
                        break;
                    }
                case UG_HOTHEX:
                    {
                        AddHotkey(UG_HOTHEX, MOD_ALT, key);
                        break;
                    }
                case UG_HOTIMAGE:
                    {
                        AddHotkey(UG_HOTIMAGE, MOD_ALT, key);
                        break;
                    }
            }
        }

        /// <summary>
        /// Unregisters the preview ids without removing their list entries, so a later
        /// EnableHotkeys registers them again.
        /// </summary>
        public void UnregisterPreviewHotkeys()
        {
            UnregisterHotKey(_formHandle, UG_HOTRTFA);
            UnregisterHotKey(_formHandle, UG_HOTRTFU);
            UnregisterHotKey(_formHandle, UG_HOTHTML);
            UnregisterHotKey(_formHandle, UG_HOTTEXT);
            UnregisterHotKey(_formHandle, UG_HOTDATAGRIG);
            UnregisterHotKey(_formHandle, UG_HOTFILES);
            UnregisterHotKey(_formHandle, UG_HOTHEX);
            UnregisterHotKey(_formHandle, UG_HOTIMAGE);
        }

        /// <summary>
        /// Returns the uppercase character after the first '&amp;' as an int, which for letters
        /// matches the virtual-key code: "&amp;Text" gives 'T', 84. Without '&amp;' it returns -1.
        /// A '&amp;' as the last character puts index + 1 outside the string and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetHotkeyFromString(string text)
        {
            int index = text.IndexOf("&");
            if (index != -1)
            {
                var upperdText = text.ToUpper();
                return upperdText[index + 1];
            }
            return -1;
        }

        /// <summary>
        /// The entry is recorded whether or not registration succeeded.
        /// </summary>
        private void AddHotkey(int id, int modifier, int keyCode)
        {
            RegisterHotKey(_formHandle, id, modifier, keyCode);
            _hotkeyList.Add(new UGHotKey(id, modifier, keyCode));
        }

        /// <summary>
        /// Immutable record of one registration, kept so the key can be re-registered or
        /// unregistered later.
        /// </summary>
        private class UGHotKey
        {
            public UGHotKey(int id, int modifier, int keyCode)
            {
                Id = id;
                Modifier = modifier;
                KeyCode = keyCode;
            }

            public int Id { get; private set; }

            public int Modifier { get; private set; }

            public int KeyCode { get; private set; }
        }
    }
}
