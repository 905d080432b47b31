/*
 * Hosts a set of WinForms child controls that an external UGController drives through command
 * notifications: hiding, showing and enabling them, and reporting splitter collapse state back to
 * that controller. ControlFiller flattens the child tree into a private list, and ShowAll, HideAll
 * and EnableCtrl act only on that list. A publisher must be attached, through SetPublisher or a
 * SetPublisher notification, before Show/Hide commands naming this container arrive, because those
 * paths call into it. UI work is marshalled to the control's thread through Invoke, and wheel
 * scrolling is forwarded to the child under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using Microsoft.API;
using Win32Types;

namespace LordaRio.UI.UserControls
{
    public class UGContainer : UserControl, IContainer
    {
        #region Properties
        /// <summary>
        /// Flat list of every control the Show/Hide/Enable commands act on; it is filled only by
        /// ControlFiller, AddControl and AddSingleControl, so controls added to Controls later are
        /// not affected unless registered, and nothing removes duplicates.
        /// </summary>
        private readonly List<Control> _controlsCollection;
        protected UGController mPublisher;
        public bool FromEs;
        /// <summary>
        /// Compared with the string passed in Hide/Show/Enable commands; with this default neither
        /// the "UGListControl" nor the "UGPreviewTab" splitter branch in Notification can match, so
        /// a subclass has to assign one of those names to get them.
        /// </summary>
        protected string ContainerName = "UGContainer";
        /// <summary>
        /// Used to filter targeted notifications by its ToString() name and to choose the EsPreview
        /// splitter when it is Destination.
        /// </summary>
        public ControlOwned ControlOwned { get; set; }

        #endregion

        #region Delegates

        public delegate void LogDelegate(LogType type, string message);
        /// <summary>
        /// Wraps HideAll and ShowAll so they can be passed to Invoke when a command arrives off the
        /// UI thread.
        /// </summary>
        public delegate void EmptyDel();

        #endregion

        #region Methods
        #region private
        #region Ctor

        public UGContainer()
        {
            _controlsCollection = new List<Control>();
        }

        #endregion

        /// <summary>
        /// Walks the direct children and, through AddControl, all of their descendants in
        /// depth-first order; calling it twice adds every control twice.
        /// </summary>
        protected void ControlFiller()
        {
            foreach (Control control in Controls)
            {
                _controlsCollection.Add(control);
                AddControl(control);
            }
        }
        #endregion

        #region public

        /// <summary>
        /// For example, (Preview, 2, true) describes collapsing panel 2 of the Preview splitter,
        /// which is what Notification sends when the preview tab is hidden.
        /// </summary>
        public static SplitterInfo ConstructSplitterInfo(SplitterInfo.SplitterId splitNum, int panelNum, bool state)
        {
            SplitterInfo info = new SplitterInfo
                                    {
                                        Splitter = splitNum,
                                        PanelNum = panelNum,
                                        Collapsed = state
                                    };
            return info;

        }

        public UGController GetPublisher()
        {
            return mPublisher;
        }

        /// <summary>
        /// Registers this container with the publisher and then runs the subclass delegate setup,
        /// so InitDelegates sees mPublisher already set.
        /// </summary>
        private void SetPublisher( UGController publisher)
        {
            mPublisher = publisher;
            mPublisher.AddOneControl(this);
            InitDelegates();
        }

        /// <summary>
        /// With setForChildCtrl true, the container is registered through both AddOneControl and
        /// AddControl and a SetPublisher command is broadcast; InitDelegates is not called here.
        /// Since mPublisher is assigned first, a SetPublisher notification that comes back to this
        /// container stops at the early return in Notification.
        /// </summary>
        public  void SetPublisher(UGController publisher, bool setForChildCtrl)
        {
            if(!setForChildCtrl)
            {
                SetPublisher(publisher);
                return;
            }
            mPublisher = publisher;
            mPublisher.AddOneControl(this);
            mPublisher.AddControl(this);
            mPublisher.Notify(UGCommand.SetPublisher, mPublisher);
        }

        /// <summary>
        /// Recursive helper for ControlFiller that adds every descendant of ctrl, but not ctrl
        /// itself.
        /// </summary>
        private void AddControl(Control ctrl)
        {
            foreach (Control control in ctrl.Controls)
            {
                _controlsCollection.Add(control);
                AddControl(control);
            }
        }

        public void AddSingleControl(Control ctrl)
        {
            _controlsCollection.Add(ctrl);
        }

        public void InitDeleg()
        {
            InitDelegates();
        }
        /// <summary>
        /// Overridden by subclasses to hook into the publisher; it runs after mPublisher is
        /// assigned in both SetPublisher and the SetPublisher notification.
        /// </summary>
        protected virtual void InitDelegates()
        {
        }
        #endregion
        #endregion

        #region Show/Hide/Other
        /// <summary>
        /// Shows the registered children before the container itself and then sets Visible as well.
        /// </summary>
        protected void ShowAll()
        {
            foreach (Control control in _controlsCollection)
            {
                control.Show();
            }
            Show();
            Visible = true;
        }
        private void HideAll()
        {
            foreach (Control control in _controlsCollection)
            {
                control.Hide();
            }
            Hide();
            Visible = false;
        }
        #endregion

        /// <summary>
        /// A non-empty toElement that differs from ControlOwned.ToString() drops the command,
        /// except SetPublisher, which is always handled; an empty toElement reaches every
        /// container.
        /// </summary>
        public virtual void Notification(UGCommand command, object obj, string toElement = "")
        {
            if (ControlOwned.ToString() != toElement && !string.IsNullOrEmpty(toElement) && command != UGCommand.SetPublisher)
            { return; }
            switch (command)
            {
                case UGCommand.SetPublisher:
                    // The first publisher wins: once mPublisher is set, later SetPublisher
                    // notifications neither replace it nor rerun InitDelegates.
                    if (mPublisher != null)
                    { return; }
                    mPublisher = (UGController)obj;
                    InitDelegates();
                    break;
                case UGCommand.HideCtrl:
                    // A null obj skips the name check and hides unconditionally; a non-string obj
                    // becomes null and fails the check, so nothing is hidden.
                    if (obj != null)
                    {
                        string strObj = obj as string;
                        if(strObj != ContainerName)
                        {
                            break;
                        }
                        if (strObj == "UGListControl")
                        {
                            // The list control collapses panel 1 and the preview tab panel 2; a
                            // Destination container reports on the EsPreview splitter instead of
                            // Preview, and the report is addressed back to this container's own
                            // name.
                            SplitterInfo infoList = ConstructSplitterInfo(SplitterInfo.SplitterId.Preview, 1, true);
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                infoList = ConstructSplitterInfo(SplitterInfo.SplitterId.EsPreview, 1, true);
                            }
                            mPublisher.Notify(UGCommand.SetSplitterInfo, infoList, ControlOwned.ToString());
                        }
                        if (strObj == "UGPreviewTab")
                        {
                            SplitterInfo infoPre = ConstructSplitterInfo(SplitterInfo.SplitterId.Preview, 2, true);
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                infoPre = ConstructSplitterInfo(SplitterInfo.SplitterId.EsPreview, 2, true);
                            }
                            mPublisher.Notify(UGCommand.SetSplitterInfo, infoPre, ControlOwned.ToString());
                        }
                    }


                    // HideAll touches controls, so it runs through Invoke when the command comes
                    // from another thread.
                    var delegHide = new EmptyDel(HideAll);
                    if (InvokeRequired)
                        Invoke(delegHide);
                    else delegHide();
                    break;
                case UGCommand.ShowCtrl:
                    if (obj != null)
                    {
                        string strObj = obj as string;
                        if(strObj != ContainerName)
                        {
                            break;
                        }
                        if (strObj == "UGListControl")
                        {
                            SplitterInfo infoList = ConstructSplitterInfo(SplitterInfo.SplitterId.Preview, 1, false);
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                infoList = ConstructSplitterInfo(SplitterInfo.SplitterId.EsPreview, 1, false);
                            }
                            mPublisher.Notify(UGCommand.SetSplitterInfo, infoList, ControlOwned.ToString());
                        }
                        if (strObj == "UGPreviewTab")
                        {
                            SplitterInfo infoPre = ConstructSplitterInfo(SplitterInfo.SplitterId.Preview, 2, false);
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                infoPre = ConstructSplitterInfo(SplitterInfo.SplitterId.EsPreview, 2, false);
                            }
                            mPublisher.Notify(UGCommand.SetSplitterInfo, infoPre, ControlOwned.ToString());
                        }
                    }

                    var delShow = new EmptyDel(ShowAll);
                    // A Source container stays hidden while the publisher reports NeedStopActions,
                    // although the splitter state above has already been sent.
                    if (mPublisher.NeedStopActions && ControlOwned == ControlOwned.Source)
                    {
                        break;
                    }
                    if (InvokeRequired)
                        Invoke(delShow);
                    else delShow();
                    break;
                case UGCommand.EnableCtrl:
                    // Unlike Hide and Show, a null obj enables nothing; only a matching container
                    // name enables the container and every registered child.
                    if (obj != null)
                    {
                        string strObj = obj as string;
                        if(strObj != ContainerName)
                        {
                            break;
                        }
                        Enabled = true;
                        foreach (Control control in _controlsCollection)
                        {
                            control.Enabled = true;
                        }
                    }
                    break;
                case UGCommand.ControllerInitialized:
                    break;
            }
        }

        public virtual object Query(UGCommand command, object obj, string toElement = "")
        {
            return null;
        }

        /// <summary>
        /// The bitmap is never drawn on apart from a transparent fill, so the icon is fully
        /// transparent. Icon.FromHandle does not own the native handle, so the result is cloned
        /// into an independent Icon before DestroyIcon releases the handle.
        /// </summary>
        protected  Icon CreateTransparentIcon()
        {
            var canvas = new Bitmap(32, 32);
            var g = Graphics.FromImage(canvas);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillRectangle(Brushes.Transparent, new Rectangle(0, 0, canvas.Width, canvas.Height));
            IntPtr hicon = canvas.GetHicon();
            var newIcon = Icon.FromHandle(hicon).Clone() as Icon;
            NativeMethods.DestroyIcon(hicon);
            g.Dispose();
            canvas.Dispose();
            return newIcon;
        }

        public enum ScrollDirection
        {
            Up,
            Down
        };

        /// <summary>
        /// p is in screen coordinates and is converted to client space; GetChildAtPoint looks only
        /// at direct children, so the hit is the topmost child containing the point.
        /// </summary>
        public virtual void PerformContextScroll(Point p, int delta)
        {
            var childAtPoint = GetChildAtPoint(PointToClient(p));
            // no child found: aborting...
            if (childAtPoint == null)
                return;
            // if it is a tabcontrol, its better to use a built-in checkup method
            UGTabControl tabCtrl = childAtPoint as UGTabControl;
            // Tab controls receive the original screen point and delta and handle the scroll
            // themselves.
            if (tabCtrl != null)
            {
                tabCtrl.PerformContextScroll(p, delta);
                return;
            }
            // if its a custom control or a "normal" one, we could use a general handling method
            ScrollDirection scrollDirection = GetScrollDirection(delta);
            switch (scrollDirection)
            {
                case ScrollDirection.Up:
                    // One message per line: a delta of 240 with 3 wheel lines gives 240/120 = 2,
                    // times 3 = 6 messages; a delta below 120 in magnitude, such as 60, divides to
                    // 0 and sends none.
                    for (int i = 0; i < Math.Abs(delta / 120) * SystemInformation.MouseWheelScrollLines; i++)
                        Win32.SendMessage(childAtPoint.Handle, 0x115, 0, 0);
                    break;
                case ScrollDirection.Down:
                    // Same count as the Up case, but the message is sent with wParam 1 instead of
                    // 0.
                    for (int i = 0; i < Math.Abs(delta / 120) * SystemInformation.MouseWheelScrollLines; i++)
                        Win32.SendMessage(childAtPoint.Handle, 0x115, 1, 0);
                    break;
            }
        }

        /// <summary>
        /// A zero delta counts as Up.
        /// </summary>
        public static ScrollDirection GetScrollDirection(int delta)
        {
            if (delta >= 0)
                return ScrollDirection.Up;
            return ScrollDirection.Down;
        }

        #region Helper methods
        /// <summary>
        /// Walks up the control tree and returns the next workspace
        /// </summary>
        /// <param name="ctrl">The control to start from</param>
        /// <returns>The nearest control that's a UGWorkspace</returns>
        private UGWorkspace GetWorkspace(Control ctrl)
        {
            // if we are currently a workspace, then we should return ourselves
            if (ctrl is UGWorkspace)
                return ctrl as UGWorkspace;
            // if this control has no parent, we could not determine the parent, therfore we return null
            if (ctrl.Parent == null)
                return null;
            // if our parent is a workspace, then we should return our parent
            if (ctrl.Parent is UGWorkspace)
                return ctrl.Parent as UGWorkspace;
            // call recursively
            return GetWorkspace(ctrl.Parent);
        }
        /// <summary>
        /// Returns the id of the nearest workspace
        /// </summary>
        public int WorkspaceId
        {
            // Returns -1 when neither this container nor any ancestor is a UGWorkspace.
            get
            {
                UGWorkspace ws = GetWorkspace(this);
                return ws == null ? -1 : ws.Id;
            }
        }

        /// <summary>
        /// Skips the call and logs a warning when the control has no handle yet or is disposed.
        /// Otherwise it either calls method directly or blocks on Invoke until the UI thread has
        /// run it.
        /// </summary>
        public static void InvokeIfRequired(MethodInvoker method, Control control)
        {
            if (!control.IsHandleCreated || control.IsDisposed)
            {
                Logger.Log(LogType.Warning, string.Format("[WARNING]Couldn't invoke {0}.", method.Method), false);
                return;
            }
            if (control.InvokeRequired)
            {
                control.Invoke(method);
            }
            else
            {
                method();
            }
        }
        /// <summary>
        /// Same as the static overload, but it checks and marshals on this container itself.
        /// </summary>
        protected void InvokeIfRequired(MethodInvoker method)
        {
            if (!IsHandleCreated || IsDisposed)
            {
                Logger.Log(LogType.Warning, string.Format("[WARNING]Couldn't invoke {0}.", method.Method), false);
                return;
            }
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }
        }
        #endregion
    }
}
