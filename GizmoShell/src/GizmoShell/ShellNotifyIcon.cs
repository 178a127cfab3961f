/*
 * Mirrors one notification-area icon's registration data (ICONDATA) into observable properties,
 * and posts synthetic mouse and balloon messages to the window that owns the icon. The constructor
 * runs Refresh and then reads the owning process id from Hwnd. Each setter raises PropertyChanged.
 * Version chooses the message layout. For version 4, the event code and icon id go into lParam and
 * the cursor position into wParam; every other version gets the id as wParam and the event as
 * lParam. IsMouseEnterNotified makes sure hover is reported only once until MouseLeave. Refresh
 * sets PopupVisible, and PopupClicked or PopUpClose clears it.
 */
using System;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Media;
using Win32API.Headers.Shell32.Enumerations;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Headers.WinUser.Macros;
using Win32API.Modules;
using CoreLib.Tools;
using System.Windows.Forms;
using SharedLib;

namespace GizmoShell
{
    /// <summary>
    /// Every settable property has a protected setter, so outside code can change state only
    /// through Refresh, SetVersion and the emulation methods.
    /// </summary>
    public class ShellNotifyIcon : PropertyChangedNotificator, IShellNotifyIcon
    {
        // Notify icon flags
        private const uint FlagMessage = 0x01;
        private const uint FlagIcon = 0x02;
        private const uint FlagTip = 0x04;
        private const uint FlagState = 0x08;
        private const uint FlagInfo = 0x10;
        private const uint FlagGuid = 0x20;
        private const uint FlagShowTip = 0x80;

        // Notify icon states
        private const int StateHidden = 0x01;
        private const int StateShared = 0x02;

        // Selection message sent to version 4 icons
        private const int SelectMessage = 0x400;

        // Private members
        private string toolTip;
        private string infoTitle;
        private string info;
        private bool isHidden;
        private bool isShared;
        private bool hasIcon;
        private uint timeOut;
        private IntPtr hWnd = IntPtr.Zero;
        private uint id;
        private Guid guid = Guid.Empty;
        private uint callBack;
        /// <summary>
        /// Stays 0 until Refresh sees a value from 1 to 4 or SetVersion assigns one. The emulation
        /// methods branch on 0, 3 and 4.
        /// </summary>
        private uint version;
        private ImageSource icon;
        private ImageSource baloonIcon;
        /// <summary>
        /// Tracks whether a balloon with text has been reported as shown. PopUpClose uses it to
        /// post a close notification only once.
        /// </summary>
        private bool popupVisible;
        /// <summary>
        /// Only ever set to true by Refresh. The getter also reports true for every version below
        /// 4.
        /// </summary>
        private bool isStandartToolTip;
        private ToolTipIcon toolTipIcon;
        /// <summary>
        /// Captured once in the constructor. A later Refresh that changes Hwnd does not update it.
        /// </summary>
        private int processId;

        /// <summary>
        /// Rejects null before any state is touched.
        /// </summary>
        public ShellNotifyIcon(ICONDATA data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            Refresh(data);
            // This must follow Refresh, because the process lookup needs Hwnd, which Refresh sets.
            ProcessId = Shell.GetWindowProcessId(Hwnd);
        }

        /// <summary>
        /// Gets the icon image.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource Icon
        {
            get { return icon; }
            protected set
            {
                icon = value;
                RaisePropertyChanged("Icon");
            }
        }
        /// <summary>
        /// Gets the baloon icon image.
        /// </summary>
        /// <value>The baloon icon.</value>
        public ImageSource BaloonIcon
        {
            get { return baloonIcon; }
            protected set
            {
                baloonIcon = value;
                RaisePropertyChanged("BaloonIcon");
            }
        }
        /// <summary>
        /// Gets the icon of the tool tip.
        /// </summary>
        /// <value>The tool tip icon.</value>
        public ToolTipIcon ToolTipIcon
        {
            get { return toolTipIcon; }
            protected set
            {
                toolTipIcon = value;
                RaisePropertyChanged("ToolTipIcon");
            }
        }
        /// <summary>
        /// Gets the Tool Tip text.
        /// </summary>
        /// <value>The tool tip.</value>
        public string ToolTip
        {
            get { return toolTip; }
            protected set
            {
                toolTip = value;
                RaisePropertyChanged("ToolTip");
            }
        }
        /// <summary>
        /// Gets whether the shell icon is hidden.
        /// </summary>
        /// <value>The state.</value>
        public bool IsHidden
        {
            get { return isHidden; }
            protected set
            {
                isHidden = value;
                RaisePropertyChanged("IsHidden");
                // IsVisible is computed from IsHidden and has no setter, so its change is
                // announced here.
                RaisePropertyChanged("IsVisible");
            }
        }
        public bool IsVisible { get { return !IsHidden; } }
        /// <summary>
        /// Gets the Version of the shell icon.
        /// </summary>
        /// <value>The version.</value>
        /// <remarks>
        /// Can be ignored on WinXP and above.
        /// Setting Version for a shell icon may have side effects.
        /// </remarks>
        public uint Version
        {
            get { return version; }
            protected set
            {
                version = value;
                RaisePropertyChanged("Version");
            }
        }
        /// <summary>
        /// Gets the information title text for the ballon tip.
        /// </summary>
        /// <value>The info title.</value>
        public string InfoTitle
        {
            get { return infoTitle; }
            protected set
            {
                infoTitle = value;
                RaisePropertyChanged("InfoTitle");
            }
        }

        /// <summary>
        /// Gets the TimeOut for the baloon tip.
        /// </summary>
        /// <value>The time out.</value>
        public uint TimeOut
        {
            get { return timeOut; }
            protected set
            {
                // Just to make sure someting is set.
                if (value == 0)
                {
                    // A zero timeout is replaced, so TimeOut is never 0. For example, a version 0
                    // icon whose uTimeoutOrVersion is 0 ends up with 5000.
                    value = 5000;
                }
                timeOut = value;
                RaisePropertyChanged("TimeOut");
            }
        }

        /// <summary>
        /// Gets the info text in the ballon tip.
        /// </summary>
        /// <value>The info.</value>
        public string Info
        {
            get { return info; }
            protected set
            {
                info = value;
                RaisePropertyChanged("Info");
            }
        }

        /// <summary>
        /// Gets the window handle.
        /// </summary>
        /// <value>The hWND.</value>
        public IntPtr Hwnd
        {
            get { return hWnd; }
            protected set
            {
                hWnd = value;
                RaisePropertyChanged("Hwnd");
            }
        }
        /// <summary>
        /// Gets the Id
        /// </summary>
        /// <value>The id.</value>
        public uint Id
        {
            get { return id; }
            protected set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// Gets the Guid
        /// </summary>
        /// <value>The unique identifier of the icon.</value>
        public Guid Guid
        {
            get { return guid; }
            protected set
            {
                guid = value;
                RaisePropertyChanged("Guid");
            }
        }
        /// <summary>
        /// Gets the callback message.
        /// </summary>
        /// <value>The callback message.</value>
        public uint CallBackMessage
        {
            get { return callBack; }
            protected set
            {
                callBack = value;
                RaisePropertyChanged("CallBackMessage");
            }
        }
        /// <summary>
        /// Gets the program that has spawned this icon.
        /// </summary>
        /// <value>The process.</value>
        public Process Process
        {
            get
            {
                // The process is looked up on every read instead of being cached, unlike
                // ProcessId.
                return Shell.GetWindowProcess(Hwnd);
            }
        }

        public int ProcessId
        {
            get { return processId; }
            protected set
            {
                processId = value;
                RaisePropertyChanged("ProcessId");
            }
        }

        /// <summary>
        /// Gets whether the icon is shared.
        /// </summary>
        /// <value><c>true</c> if this instance is shared; otherwise, <c>false</c>.</value>
        public bool IsShared
        {
            get { return isShared; }
            protected set
            {
                isShared = value;
                RaisePropertyChanged("IsShared");
            }
        }

        /// <summary>
        /// Gets whether the icon is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// Should only be used when the callback message RemoveNotifyIcon is received.
        /// </remarks>
        public bool IsValid { get { return IsVisible && HasIcon; } }
        /// <summary>
        /// Refresh sets this to true whenever the icon flag is present, even with a zero handle.
        /// Nothing in this class sets it back to false.
        /// </summary>
        public bool HasIcon
        {
            get { return hasIcon; }
            protected set
            {
                hasIcon = value;
                RaisePropertyChanged("HasIcon");
            }
        }

        public bool PopupVisible
        {
            get { return popupVisible; }
            protected set
            {
                popupVisible = value;
                RaisePropertyChanged("PopupVisible");
            }
        }
        public bool IsStandartToolTip
        {
            // For example, an icon at version 3 returns true even if the stored field is false; at
            // version 4 the field alone decides.
            get { return isStandartToolTip || Version < 4; }
            protected set
            {
                isStandartToolTip = value;
                RaisePropertyChanged("IsStandartToolTip");
            }
        }

        /// <summary>
        /// Latch for the version 4 hover message. MouseEnter and MouseMove set it, and MouseLeave
        /// clears it.
        /// </summary>
        private bool IsMouseEnterNotified { get; set; }

        /// <summary>
        /// Refreshes the specified shell icon data.
        /// </summary>
        /// <param name="iconData">The shell icon data.</param>
        public void Refresh(ICONDATA iconData)
        {
            // Hwnd and Id are overwritten on every call. Every other property changes only when
            // its flag bit is set, so repeated calls merge partial updates onto the earlier
            // values.
            if (iconData == null)
            {
                throw new ArgumentNullException();
            }

            Hwnd = new IntPtr(iconData.hwnd);
            Id = iconData.uID;

            // The field does double duty. Values from 1 to 4 are taken as a version; 0 or anything
            // larger leaves Version unchanged. For example, 4 sets Version to 4, while 30000 does
            // not touch it.
            if ((iconData.uTimeoutOrVersion <= 4 && iconData.uTimeoutOrVersion != 0))
            {
                Version = iconData.uTimeoutOrVersion;
            }

            if ((iconData.uFlags & FlagMessage) == FlagMessage)
            {
                CallBackMessage = iconData.uCallbackMessage;
            }

            // HasIcon becomes true even when the handle is 0; in that case the previous Icon image
            // is kept.
            if ((iconData.uFlags & FlagIcon) == FlagIcon)
            {
                HasIcon = true;
                if (iconData.hIcon != 0)
                {
                    try
                    {
                        if (iconData.hIcon != 0)
                        {
                            // Converts the native icon handle into a WPF BitmapSource. Any failure
                            // is only traced, and the earlier Icon value remains.
                            Icon = Imaging.CreateBitmapSourceFromHIcon(new IntPtr(iconData.hIcon), System.Windows.Int32Rect.Empty, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Failed extracting icon from shell notify icon " + ex.Message);
                    }
                }
            }

            if ((iconData.uFlags & FlagTip) == FlagTip)
            {
                ToolTip = iconData.szTip;
            }

            if ((iconData.uFlags & FlagState) == FlagState)
            {
                // A state bit only counts when it is set in the mask; the state then sets or clears
                // it, so a hidden or shared icon can be shown or unshared again.
                if ((iconData.dwStateMask & StateHidden) == StateHidden)
                {
                    IsHidden = (iconData.dwState & StateHidden) == StateHidden;
                }
                if ((iconData.dwStateMask & StateShared) == StateShared)
                {
                    IsShared = (iconData.dwState & StateShared) == StateShared;
                }
            }
            if ((iconData.uFlags & FlagGuid) == FlagGuid)
            {
                // Replaced only when the GUID flag is present; otherwise the earlier Guid,
                // Guid.Empty by default, is kept.
                Guid = iconData.guidItem;
            }
            if ((iconData.uFlags & FlagInfo) == FlagInfo)
            {
                // Info and InfoTitle are both overwritten together, even if either string is
                // empty.
                Info = iconData.szInfo;
                InfoTitle = iconData.szInfoTitle;

                // A custom balloon image is used only for version 4 with a non-zero handle. In
                // every other case, dwInfoFlags is cast directly, so its numeric value must match
                // a ToolTipIcon member.
                if (Version == 4 && iconData.hBalloonIcon != 0)
                {
                    try
                    {
                        BaloonIcon = Imaging.CreateBitmapSourceFromHIcon(new IntPtr(iconData.hBalloonIcon), System.Windows.Int32Rect.Empty, null);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        Trace.WriteLine("Failed extracting icon from shell notify icon " + ex.Message);
                    }
                }
                else
                {
                    ToolTipIcon = (ToolTipIcon)iconData.dwInfoFlags;
                }
                // Below version 4 the timeout comes from the shared field, where 0 becomes 5000
                // through the setter. For example, 15000 with Version 0 gives TimeOut 15000.
                // Version 4 and above always get 10000.
                if (Version < 4)
                {
                    TimeOut = iconData.uTimeoutOrVersion;
                }
                else
                {
                    TimeOut = 10000;
                }

                // The flag can only turn standard tooltips on; a later Refresh without it does not
                // turn them off.
                if ((iconData.uFlags & FlagShowTip) == FlagShowTip)
                {
                    IsStandartToolTip = true;
                }
                // A balloon with text is reported to the owner as NIN_BALLOONSHOW (in the version 4
                // layout for version 4 icons) and then counted as visible, which enables the close
                // notification in PopUpClose.
                if (!string.IsNullOrWhiteSpace(Info))
                {
                    if (Version == 4)
                    {
                        // wParam is zero. lParam carries NIN_BALLOONSHOW in the low word and the
                        // icon id in the high word.
                        User32.PostMessage(Hwnd, CallBackMessage, IntPtr.Zero, Macros.MakeLParam((int)NIN.NIN_BALLOONSHOW, (int)Id));
                    }
                    else
                    {
                        // In the legacy layout, wParam carries the id and lParam the event code.
                        User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NIN.NIN_BALLOONSHOW));
                    }
                    PopupVisible = true;
                }
            }
        }

        /// <summary>
        /// Sets the version.
        /// </summary>
        /// <param name="iconData">The shell icon data.</param>
        public void SetVersion(ICONDATA iconData)
        {
            if (iconData == null)
            {
                throw new ArgumentNullException();
            }
            // Unlike Refresh, any value is stored without filtering. For example, 0 switches the
            // icon back to the legacy layout, and 5 makes PopUpClose post BalloonTipClosed.
            Version = iconData.uTimeoutOrVersion;
        }

        public void RightClick()
        {
            // Each parameterless overload reads the current cursor position and delegates to the
            // overload that takes a point.
            var point = MouseUtilities.GetMousePosition();
            RightClick(point);
        }
        /// <summary>
        /// Emulates a right click on the shell icon.
        /// </summary>
        public void RightClick(Win32API.Headers.POINT mousePoint)
        {
            // Allows the owning process to take the foreground, so a menu it opens in response can
            // come to the front. Every emulation method does this before posting.
            User32.AllowSetForegroundWindow(ProcessId);
            //http://msdn.microsoft.com/en-us/library/windows/desktop/bb773352(v=vs.85).aspx
            //http://msdn.microsoft.com/en-us/library/windows/desktop/bb773345(v=vs.85).aspx. "When the shell issues the NIN_POPUPOPEN and NIN_POPUPCLOSE"
            if (Version == 3)
            {
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.RightButtonDown));
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.ContextMenu));
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.RightButtonUp));
            }
            else if (Version == 0)
            {
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.RightButtonDown));
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.RightButtonUp));
            }
            else if (Version == 4)
            {
                // wParam packs the cursor x into the low word and y into the high word. lParam
                // packs the event into the low word and the icon id into the high word.
                User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.RightButtonDown, (int)Id));
                User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.ContextMenu, (int)Id));
                User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.RightButtonUp, (int)Id));
            }
        }

        public void MouseLeave()
        {
            var point = MouseUtilities.GetMousePosition();
            MouseLeave(point);
        }
        public void MouseLeave(Win32API.Headers.POINT mousePoint)
        {
            User32.AllowSetForegroundWindow(ProcessId);
            // Only version 4 icons receive a leave message. Clearing the latch lets the next
            // MouseEnter or MouseMove post hover again.
            if (Version == 4)
            {
                User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.MouseLeave, (int)id));
                IsMouseEnterNotified = false;
            }
        }

        public void MouseEnter()
        {
            var point = MouseUtilities.GetMousePosition();
            MouseEnter(point);
        }
        /// <summary>
        /// Emulates a mouse enter event for the shell icon.
        /// </summary>
        /// <param name="mousePoint">The point on which the emulation takes place.</param>
        public void MouseEnter(Win32API.Headers.POINT mousePoint)
        {
            User32.AllowSetForegroundWindow(ProcessId);
            // Posts hover at most once per enter/leave cycle. Other versions receive nothing.
            if (Version == 4 && !IsMouseEnterNotified)
            {
                User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.MouseHover, (int)id));
                IsMouseEnterNotified = true;
            }
        }

        public void MouseMove()
        {
            var point = MouseUtilities.GetMousePosition();
            MouseMove(point);
        }
        /// <summary>
        /// Emulates mouse move for the shell icon
        /// </summary>
        /// <param name="mousePoint">The point on which the emulation takes place.</param>
        public void MouseMove(Win32API.Headers.POINT mousePoint)
        {
            User32.AllowSetForegroundWindow(ProcessId);
            // For version 4, a move only serves to raise hover once. Other versions get a
            // MouseMove message on every call.
            if (Version == 4)
            {
                if (!IsMouseEnterNotified)
                {
                    User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.MouseHover, (int)id));
                    IsMouseEnterNotified = true;
                }
            }
            else
            {
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.MouseMove));
            }
        }
        public void LeftClick()
        {
            var point = MouseUtilities.GetMousePosition();
            LeftClick(point);
        }

        /// <summary>
        /// Emulates the left click for the shell Icon
        /// </summary>
        public void LeftClick(Win32API.Headers.POINT mousePoint)
        {
            User32.AllowSetForegroundWindow(ProcessId);
            // Unlike RightClick, any version of 4 or higher takes the packed layout here, and
            // everything below 4 takes the legacy one.
            if (Version >= 4)
            {
                IntPtr mousePositionW = Macros.MakeWParam(mousePoint.x, mousePoint.y);

                // SelectMessage is posted before the button down and up messages, all sharing the
                // same cursor position.
                User32.PostMessage(Hwnd, CallBackMessage, mousePositionW, Macros.MakeLParam(SelectMessage, (int)Id));
                User32.PostMessage(Hwnd, CallBackMessage, mousePositionW, Macros.MakeLParam((int)NotifyIconMessage.LeftButtonDown, (int)Id));
                User32.PostMessage(Hwnd, CallBackMessage, mousePositionW, Macros.MakeLParam((int)NotifyIconMessage.LeftButtonUp, (int)Id));
            }
            else
            {
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.LeftButtonDown));
                User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.LeftButtonUp));
            }
        }

        public void DoubleClick()
        {
            DoubleClick(System.Windows.Input.MouseButton.Left);
        }
        public void DoubleClick(System.Windows.Input.MouseButton button)
        {
            var point = MouseUtilities.GetMousePosition();
            DoubleClick(point, button);
        }
        public void DoubleClick(Win32API.Headers.POINT mousePoint, System.Windows.Input.MouseButton button)
        {
            User32.AllowSetForegroundWindow(ProcessId);
            // For version 4 and above, a visible balloon is closed first. Buttons other than Left
            // and Right post nothing in either layout.
            if (Version >= 4)
            {
                PopUpClose();
                if (button == System.Windows.Input.MouseButton.Left)//Primary button doesn't exist for V4.
                {
                    User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.LeftButtonDoubleClick, (int)id));
                }
                else if (button == System.Windows.Input.MouseButton.Right)
                {
                    User32.PostMessage(Hwnd, CallBackMessage, Macros.MakeWParam(mousePoint.x, mousePoint.y), Macros.MakeLParam((int)NotifyIconMessage.RightButtonDoubleClick, (int)id));
                }
            }
            else
            {
                if (button == System.Windows.Input.MouseButton.Left)
                {
                    User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.LeftButtonDoubleClick));
                }
                else if (button == System.Windows.Input.MouseButton.Right)
                {
                    User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.RightButtonDoubleClick));
                }
            }
        }

        /// <summary>
        /// Fakes the popup being clicked
        /// </summary>
        public void PopupClicked()
        {
            // Always uses the legacy layout, whatever the Version, and then marks the balloon as
            // hidden.
            User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.BalloonTipClicked));
            PopupVisible = false;
        }

        public void PopUpClose()
        {
            // Does nothing when no balloon is marked visible, so repeated calls post at most one
            // message.
            if (PopupVisible)
            {
                // Only versions above 4 get BalloonTipClosed. Versions 4 and below get
                // BalloonHideReasonUserCanceled.
                if (Version > 4)
                {
                    User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.BalloonTipClosed));
                }
                else
                {
                    User32.PostMessage(Hwnd, CallBackMessage, new IntPtr(Id), new IntPtr((uint)NotifyIconMessage.BalloonHideReasonUserCanceled));
                }
                PopupVisible = false;
            }
        }

        public override string ToString()
        {
            string processName = "Unknown Process";
            try
            {
                // Any exception from the process lookup is swallowed, and the fallback name is
                // kept.
                processName = Process.ProcessName;
            }
            catch { }
            // Puts the tooltip first and the process name in parentheses, for example "Volume
            // (explorer)".
            return string.Format("{1} ({0})", processName, ToolTip);
        }
    }
}
