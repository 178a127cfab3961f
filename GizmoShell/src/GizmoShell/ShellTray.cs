/*
 * Imitates the Windows taskbar window. It registers the window classes that programs look up to
 * find the taskbar, builds a zero-size window tree from them, and answers the WM_COPYDATA requests
 * those programs send. All five classes share Shell_TrayWnd_WndProc. That procedure ignores
 * messages until WM_CREATE, then passes each message to TaryWindowMessage and routes WM_COPYDATA
 * by its dwData code to the notification-icon, app-bar, icon-identifier or in-process handler,
 * whose return value becomes the reply. Notification icons live in a list guarded by opLock and
 * keyed by icon ID plus owner window; requests change that list and raise events on thread-pool
 * tasks, and the exit of an icon's owner process removes its icons. Install must run before any
 * request can arrive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Win32API.Headers;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Headers.Shell32.Enumerations;
using Win32API.Headers.WinUser.Enumerations;
using Win32API.Headers.WinUser.Structures;
using Win32API.Modules;
using Point = Win32API.Headers.POINT;
using Rect = Win32API.Headers.RECT;

namespace GizmoShell
{
    public class ShellTray : WindowInfo
    {
        /// <summary>
        /// Window class names of the taskbar window tree, so that code searching for these class
        /// names, such as FindWindow on Shell_TrayWnd, finds the windows Install creates.
        /// </summary>
        readonly string TRAY_WINDOW_CLASS_NAME = "Shell_TrayWnd";
        readonly string TRAY_NOTIFY_WINDOW_CLASS_NAME = "TrayNotifyWnd";
        readonly string TRAY_REBAR_WINDOW_CLASS_NAME = "ReBarWindow32";
        readonly string TRAY_TASK_SWITCH_WINDOW_CLASS_NAME = "MSTaskSwWClass";
        readonly string TRAY_CLOCK_WINDOW_CLASS_NAME = "TrayClockWClass";

        /// <summary>
        /// Set by the first WM_CREATE the window procedure sees and cleared by Uninstall; while
        /// false, every message goes straight to DefWindowProc.
        /// </summary>
        bool windowCreated;
        /// <summary>
        /// Guards the icon list and the lazy creation of all three lists. Monitor locks are
        /// reentrant, so nested calls on one thread do not deadlock, for example InternalModifyIcon
        /// calling InternalRemoveIcon, which calls GetIconSafe and then ContainsIcon, each taking
        /// this lock again.
        /// </summary>
        object opLock = new object();
        /// <summary>
        /// Holds the delegate marshaled as the native window procedure. It stays reachable for as
        /// long as this object lives, because the garbage collector would otherwise be free to
        /// collect it while Windows still calls the function pointer.
        /// </summary>
        WndProc trayWndProcDelegate;
        
        /// <summary>
        /// Known notification icons. InternalAdd checks ContainsIcon first, so no two entries share
        /// the same ID and owner window.
        /// </summary>
        List<ShellNotifyIcon> trayIcons;
        /// <summary>
        /// App bars recorded on ABM_NEW.
        /// </summary>
        List<ShellAppBar> appBars;
        /// <summary>
        /// Owner processes whose Exited event is subscribed by AttachProcessExit.
        /// </summary>
        List<Process> processList;

        #region events

        /// <summary>
        /// Raised when a notificationicon is added
        /// </summary>
        public event ShellNotifyIconEventDelegate ShellNotifyIconAdded;

        /// <summary>
        /// Raised when a notificationicon is removed
        /// </summary>
        public event ShellNotifyIconEventDelegate ShellNotifyIconRemoved;

        /// <summary>
        /// Raised when a notification icons data is updated
        /// </summary>
        public event ShellNotifyIconEventDelegate ShellNotifyIconUpdated;

        /// <summary>
        /// Raised when a notification icons version is set
        /// </summary>
        public event ShellNotifyIconEventDelegate ShellNotifyIconVersionSet;

        /// <summary>
        /// Rasied when tray window get a message
        /// </summary>
        public event WindowMessageDlegeate TaryWindowMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Creates the list on first access with double-checked locking. The outer null test skips
        /// the lock once the list exists, and the inner test stops two threads that both saw null
        /// from each creating a list. The list itself is not locked here; callers lock opLock
        /// around its use.
        /// </summary>
        List<ShellNotifyIcon> TrayIcons
        {
            get
            {
                if (trayIcons == null)
                {
                    lock (opLock)
                    {
                        if (trayIcons == null)
                        {
                            trayIcons = new List<ShellNotifyIcon>();
                        }
                    }
                }

                return trayIcons;
            }
        }

        /// <summary>
        /// Same lazy creation as TrayIcons, for the processes watched by AttachProcessExit.
        /// </summary>
        List<Process> Processes
        {
            get
            {
                if (processList == null)
                {
                    lock (opLock)
                    {
                        if (processList == null)
                        {
                            processList = new List<Process>();
                        }
                    }
                }

                return processList;
            }
        }

        /// <summary>
        /// Same lazy creation as TrayIcons, for the app bars added on ABM_NEW.
        /// </summary>
        List<ShellAppBar> AppBars
        {
            get
            {
                if (appBars == null)
                {
                    lock (opLock)
                    {
                        if (appBars == null)
                        {
                            appBars = new List<ShellAppBar>();
                        }
                    }
                }

                return appBars;
            }
        }

        /// <summary>
        /// Set by Install and IntPtr.Zero before that. The other child handles below follow the
        /// same rule.
        /// </summary>
        public IntPtr NotifyWindowHandle
        {
            get;
            protected set;
        }

        public IntPtr RebarWindowHandle
        {
            get;
            protected set;
        }

        public IntPtr TaskSwitchWindowHandle
        {
            get;
            protected set;
        }

        public IntPtr ClockWindowHandle
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each read wraps the current handle in a new WindowInfo. Before Install, that handle is
        /// IntPtr.Zero.
        /// </summary>
        public WindowInfo TrayNotifyWindow
        {
            get
            {
                return new WindowInfo(NotifyWindowHandle);
            }
        }

        public WindowInfo ReBarWindow
        {
            get
            {
                return new WindowInfo(RebarWindowHandle);
            }
        }

        public WindowInfo TaskSwicthWindow
        {
            get
            {
                return new WindowInfo(TaskSwitchWindowHandle);
            }
        }

        public WindowInfo ClockWindow
        {
            get
            {
                return new WindowInfo(ClockWindowHandle);
            }
        }

        #endregion

        #region function

        /// <summary>
        /// Registers five classes from one WNDCLASSEX and creates the tray window with its
        /// children. The notify and rebar windows are children of the tray, the task switch window
        /// is a child of the rebar, and the clock is a child of the notify window. Any failure
        /// throws at once and leaves earlier registrations and windows in place. A second call
        /// fails at the first RegisterClassEx, because the class already exists.
        /// </summary>
        public void Install()
        {
            // Besides filling the structure, this stores the window procedure delegate in
            // trayWndProcDelegate, so it must run before any window is created.
            WNDCLASSEX trayWndClassParams = GetTrayWndClassParams();
            if (User32.RegisterClassEx(trayWndClassParams) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            // Only the class name changes between registrations. All five windows therefore get
            // the same procedure and module, and every one of their messages reaches
            // Shell_TrayWnd_WndProc.
            trayWndClassParams.lpszClassName = TRAY_NOTIFY_WINDOW_CLASS_NAME;
            if (User32.RegisterClassEx(trayWndClassParams) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            trayWndClassParams.lpszClassName = TRAY_TASK_SWITCH_WINDOW_CLASS_NAME;
            if (User32.RegisterClassEx(trayWndClassParams) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            trayWndClassParams.lpszClassName = TRAY_REBAR_WINDOW_CLASS_NAME;
            if (User32.RegisterClassEx(trayWndClassParams) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }
           
            trayWndClassParams.lpszClassName = TRAY_CLOCK_WINDOW_CLASS_NAME;
            if (User32.RegisterClassEx(trayWndClassParams) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            // WM_CREATE is sent during this call, so windowCreated is already true when it
            // returns. Handle is assigned only after the call returns, so the hWnd == Handle test
            // in the window procedure cannot match the tray window during creation.
            Handle = User32.CreateWindowEx((uint)WindowStylesEx.WS_EX_TOOLWINDOW, TRAY_WINDOW_CLASS_NAME, null, (uint)WindowStyles.WS_POPUP, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, Shell.ModuleHandle, IntPtr.Zero);
            if (Handle == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            NotifyWindowHandle = User32.CreateWindowEx(0, TRAY_NOTIFY_WINDOW_CLASS_NAME, null, (uint)WindowStyles.WS_CHILD, 0, 0, 0, 0, Handle, IntPtr.Zero, Shell.ModuleHandle, IntPtr.Zero);
            if (NotifyWindowHandle == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            RebarWindowHandle = User32.CreateWindowEx(0, TRAY_REBAR_WINDOW_CLASS_NAME, null, (uint)WindowStyles.WS_CHILD, 0, 0, 0, 0, Handle, IntPtr.Zero, Shell.ModuleHandle, IntPtr.Zero);
            if (RebarWindowHandle == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            // Parented to the rebar window, not to the tray window, so it must be created after
            // RebarWindowHandle is set.
            TaskSwitchWindowHandle = User32.CreateWindowEx(0, TRAY_TASK_SWITCH_WINDOW_CLASS_NAME, null, (uint)WindowStyles.WS_CHILD, 0, 0, 0, 0, RebarWindowHandle, IntPtr.Zero, Shell.ModuleHandle, IntPtr.Zero);
            if (TaskSwitchWindowHandle == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }
            // Parented to the notify window, which therefore has to exist first.
            ClockWindowHandle = User32.CreateWindowEx(0, TRAY_CLOCK_WINDOW_CLASS_NAME, null, (uint)WindowStyles.WS_CHILD, 0, 0, 0, 0, NotifyWindowHandle, IntPtr.Zero, Shell.ModuleHandle, IntPtr.Zero);
            if (ClockWindowHandle == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            // A zero return counts as failure, and the error is raised through
            // Shell.ThrowLastException rather than Win32Exception.
            if (Shell32.RegisterShellHook(Handle, RSH.RSH_REGISTER) == 0)
            {
                Shell.ThrowLastException();
            }

            if (Shell32.RegisterShellHook(Handle, RSH.RSH_REGISTER_TASKMAN) == 0)
            {
                Shell.ThrowLastException();
            }

            // Named window properties set on the tray window. TaskBandHWND points back at the tray
            // window itself.
            User32.SetProp(Handle, "AllowConsentToStealFocus", (IntPtr)1);
            User32.SetProp(Handle, "TaskBandHWND", Handle);
        }

        /// <summary>
        /// Tears down the windows children first: clock, task switch, notify, rebar, then the tray
        /// window. Close is tried on each, and Destroy only when Close returns false. The first
        /// failure throws and leaves the remaining windows and classes in place.
        /// </summary>
        public void Uninstall()
        {
            if (!ClockWindow.Close() && !ClockWindow.Destroy())
            {
                Shell.ThrowLastException();
            }
            if (!TaskSwicthWindow.Close() && !TaskSwicthWindow.Destroy())
            {
                Shell.ThrowLastException();
            }
            if (!TrayNotifyWindow.Close() && !TrayNotifyWindow.Destroy())
            {
                Shell.ThrowLastException();
            }
            if (!ReBarWindow.Close() && !ReBarWindow.Destroy())
            {
                Shell.ThrowLastException();
            }
            if (!Close() && !Destroy())
            {
                Shell.ThrowLastException();
            }
            // UnregisterClass fails while any window of the class still exists, so the classes are
            // unregistered only after all five windows are gone.
            if (!User32.UnregisterClass(TRAY_WINDOW_CLASS_NAME, Shell.ModuleHandle))
            {
                Shell.ThrowLastException();
            }
            if (!User32.UnregisterClass(TRAY_NOTIFY_WINDOW_CLASS_NAME, Shell.ModuleHandle))
            {
                Shell.ThrowLastException();
            }
            if (!User32.UnregisterClass(TRAY_TASK_SWITCH_WINDOW_CLASS_NAME, Shell.ModuleHandle))
            {
                Shell.ThrowLastException();
            }
            if (!User32.UnregisterClass(TRAY_REBAR_WINDOW_CLASS_NAME, Shell.ModuleHandle))
            {
                Shell.ThrowLastException();
            }
            if (!User32.UnregisterClass(TRAY_CLOCK_WINDOW_CLASS_NAME, Shell.ModuleHandle))
            {
                Shell.ThrowLastException();
            }

            // Reset so that after a new Install the window procedure again waits for WM_CREATE.
            windowCreated = false;
        }

        /// <summary>
        /// Returns an array snapshot taken under the lock, so callers can enumerate it while icons
        /// change. The array holds the same ShellNotifyIcon objects that later Refresh and
        /// SetVersion calls modify.
        /// </summary>
        public IEnumerable<IShellNotifyIcon> GetTrayIcons()
        {
            lock (opLock)
            {
                return TrayIcons.ToArray();
            }
        }

        #endregion

        #region logic

        /// <summary>
        /// Builds the class description shared by all five classes. cbSize must equal the structure
        /// size for RegisterClassEx to accept it. CS_DBLCLKS turns double clicks into double-click
        /// messages. No icon, cursor or background brush is set.
        /// </summary>
        WNDCLASSEX GetTrayWndClassParams()
        {
            WNDCLASSEX lpwcx = new WNDCLASSEX();
            lpwcx.lpszClassName = TRAY_WINDOW_CLASS_NAME;
            lpwcx.cbSize = (uint)Marshal.SizeOf(typeof(WNDCLASSEX));
            trayWndProcDelegate = Shell_TrayWnd_WndProc;
            lpwcx.lpfnWndProc = trayWndProcDelegate;
            lpwcx.hInstance = Shell.ModuleHandle;
            lpwcx.style = (uint)ClassStyles.CS_DBLCLKS;
            lpwcx.hIcon = IntPtr.Zero;
            lpwcx.hIconSm = IntPtr.Zero;
            lpwcx.hCursor = IntPtr.Zero;
            lpwcx.hbrBackground = IntPtr.Zero;

            return lpwcx;
        }

        /// <summary>
        /// Returns 1 when the icon is stored and 0 otherwise. It returns 0 if the ID and owner
        /// window are already known, if the icon is shared but has no image, or if the new icon is
        /// not valid. The value flows back through the window procedure as the WM_COPYDATA reply.
        /// </summary>
        IntPtr InternalAdd(ICONDATA iconData, IntPtr hwnd)
        {
            lock (opLock)
            {
                IntPtr result = IntPtr.Zero;

                if (!ContainsIcon(iconData.uID, hwnd))
                {
                    ShellNotifyIcon icon = new ShellNotifyIcon(iconData);

                    if ((icon.IsShared && !icon.HasIcon))
                    {
                        return result;
                    }

                    if (icon.IsValid)
                    {
                        result = (IntPtr)1;

                        // The owner process is watched before the icon is listed, so its exit
                        // later removes the icon through OnIconProcessExited.
                        AttachProcessExit(icon.Process);

                        TrayIcons.Add(icon);
                        // Raised while opLock is held, but RaiseIconAdded only queues tasks, so
                        // handlers run after or alongside the rest of this method.
                        RaiseIconAdded(icon);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Replies 1 whenever an icon with this ID and owner window exists, whatever the outcome of
        /// the refresh, and 0 when none does.
        /// </summary>
        IntPtr InternalModifyIcon(ICONDATA iconData, IntPtr hwnd)
        {
            lock (opLock)
            {
                IntPtr result = IntPtr.Zero;

                if (ContainsIcon(iconData.uID, hwnd))
                {
                    result = (IntPtr)1;

                    ShellNotifyIcon icon = GetIconSafe(iconData.uID, hwnd);
                    bool oldValid = icon.IsValid;

                    // Updates the stored object in place, so subscribers and earlier GetTrayIcons
                    // snapshots see the same changed instance.
                    icon.Refresh(iconData);

                    if (icon.IsValid)
                    {
                        if (!oldValid)
                        {
                            //The icon become valid addvertised even if there wasnt previously a nid_add message
                            InternalAdd(iconData, hwnd);
                        }
                        else
                        {
                            RaiseIconUpdated(icon);
                        }
                    }
                    else
                    {
                        // An icon that was valid and is no longer valid is removed through the
                        // lookup overload, which finds it again by ID and owner window and raises
                        // the removed event.
                        if (oldValid)
                        {
                            //The icon become Invalid removed even if there was no nid_delete message previously
                            InternalRemoveIcon(iconData, hwnd);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the icon matching the request's ID and owner window; returns 0 when there is
        /// none.
        /// </summary>
        IntPtr InternalRemoveIcon(ICONDATA iconData, IntPtr hwnd)
        {
            lock (opLock)
            {
                IntPtr result = IntPtr.Zero;

                ShellNotifyIcon icon = GetIconSafe(iconData.uID, hwnd);
                if (icon != null)
                {
                    return InternalRemoveIcon(icon);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes the icon from the list and then raises the removed event, all under opLock.
        /// Returns 1 for any non-null icon.
        /// </summary>
        IntPtr InternalRemoveIcon(ShellNotifyIcon icon)
        {
            lock (opLock)
            {
                IntPtr result = IntPtr.Zero;

                if (icon != null)
                {
                    TrayIcons.Remove(icon);
                    RaiseIconRemoved(icon);

                    result = (IntPtr)1;
                }

                return result;
            }
        }

        /// <summary>
        /// A known icon gets its version set and the version event raised. An unknown icon goes
        /// through InternalAdd instead. The reply is 1 in every case.
        /// </summary>
        IntPtr InternalSetVersion(ICONDATA iconData, IntPtr hwnd)
        {
            lock (opLock)
            {
                uint id = iconData.uID;
                if (ContainsIcon(id, hwnd))
                {
                    ShellNotifyIcon icon = GetIconSafe(id, hwnd);
                    icon.SetVersion(iconData);

                    RaiseIconVersionSet(icon);
                }
                else
                {
                    InternalAdd(iconData, hwnd);
                }

                return (IntPtr)1;
            }
        }

        /// <summary>
        /// The key is the icon ID together with the owner window. It scans a snapshot array.
        /// IntPtr.ToInt32 throws OverflowException in a 64-bit process when a value does not fit in
        /// 32 bits.
        /// </summary>
        bool ContainsIcon(uint id, IntPtr hwnd)
        {
            lock (opLock)
            {
                foreach (ShellNotifyIcon icon in TrayIcons.ToArray())
                {
                    if (icon.Id == id)
                    {
                        if (icon.Hwnd.ToInt32() == hwnd.ToInt32())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same match as ContainsIcon; returns the first icon found or null.
        /// </summary>
        ShellNotifyIcon GetIcon(uint id, IntPtr hwnd)
        {
            lock (opLock)
            {
                foreach (ShellNotifyIcon icon in TrayIcons.ToArray())
                {
                    if (icon.Id == id)
                    {
                        if (icon.Hwnd.ToInt32() == hwnd.ToInt32())
                        {
                            return icon;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no icon has this ID and owner window.
        /// </summary>
        ShellNotifyIcon GetIconSafe(uint id, IntPtr hwnd)
        {
            lock (opLock)
            {
                return ContainsIcon(id, hwnd) ? GetIcon(id, hwnd) : null;
            }
        }

        /// <summary>
        /// Accepts a payload only if cbData exactly equals the size of one of the two message
        /// layouts; any other size gets reply 0. Both layouts yield the same four values: app bar
        /// data, message, shared memory handle and source process ID. Messages not listed in the
        /// switch keep the initial reply 1.
        /// </summary>
        IntPtr HandleAppBarrMessage(COPYDATASTRUCT data)
        {
            uint dataSize = data.cbData;
            IntPtr result = (IntPtr)1;
            ABM message = ABM.ABM_ACTIVATE;
            IntPtr sharedMemoryHandle = IntPtr.Zero;
            _APPBARDATAV2 abdata = new _APPBARDATAV2();
            int processId = 0;

            if (dataSize == Marshal.SizeOf(typeof(_APPBARMSGDATAV2)))
            {
                _APPBARMSGDATAV2 shellData = (_APPBARMSGDATAV2)Marshal.PtrToStructure(data.lpData, typeof(_APPBARMSGDATAV2));
                abdata = shellData.abd;
                message = (ABM)shellData.dwMessage;
                sharedMemoryHandle = shellData.hSharedMemory;
                processId = shellData.dwSourceProcessId;
            }
            else if (dataSize == Marshal.SizeOf(typeof(_APPBARMSGDATAV3)))
            {
                _APPBARMSGDATAV3 shellData = (_APPBARMSGDATAV3)Marshal.PtrToStructure(data.lpData, typeof(_APPBARMSGDATAV3));
                abdata = shellData.abd;
                message = (ABM)shellData.dwMessage;
                sharedMemoryHandle = shellData.hSharedMemory;
                processId = shellData.dwSourceProcessId;
            }
            else
            {
                return IntPtr.Zero;
            }

            switch (message)
            {
                case ABM.ABM_ACTIVATE:
                    {
                        result = (IntPtr)1;
                        break;
                    }

                // Reply 0 tells the caller that no auto-hide bar is registered.
                case ABM.ABM_GETAUTOHIDEBAR:
                    {
                        result = (IntPtr)0;
                        break;
                    }
                // Always reports always-on-top state.
                case ABM.ABM_GETSTATE:
                    {
                        result = (IntPtr)ABS.ABS_ALWAYSONTOP;
                        break;
                    }
                case ABM.ABM_WINDOWPOSCHANGED:
                    {
                        result = (IntPtr)1;
                        break;
                    }
                case ABM.ABM_GETTASKBARPOS:
                    {
                        // SHLockShared maps the caller's shared memory block into this process
                        // using the caller's process ID. When it fails, nothing is written, but
                        // the reply is still 1.
                        IntPtr dataAddress = Shlwapi.SHLockShared(sharedMemoryHandle, processId);
                        if (dataAddress != IntPtr.Zero)
                        {
                            // Picks the screen edge nearest to this window's Rectangle. Left or
                            // right wins only when strictly closer than all three other edges;
                            // otherwise top wins if closer than bottom, else bottom. Example on a
                            // 1920x1080 screen with a rectangle from (0,100) to (40,980):
                            // distances are top 100, bottom 100, left 0 and right 1880, so the
                            // edge is ABE_LEFT. A rectangle from (0,1040) to (1920,1080) gives top
                            // 1040, bottom 0, left 0 and right 0; no test is strict, so it keeps
                            // ABE_BOTTOM.
                            ABE appBarEdge = ABE.ABE_BOTTOM;
                            Rectangle screenBound = Screen.FromHandle(Handle).Bounds;
                            int distanceToTop = Math.Abs(Rectangle.Top - screenBound.Top);
                            int distanceToBottom = Math.Abs(screenBound.Bottom - Rectangle.Bottom);
                            int distanceToLeft = Math.Abs(Rectangle.Left - screenBound.Left);
                            int distanceToRight = Math.Abs(screenBound.Right - Rectangle.Right);

                            if (distanceToLeft < distanceToTop && distanceToLeft < distanceToBottom && distanceToLeft < distanceToRight)
                            {
                                appBarEdge = ABE.ABE_LEFT;
                            }
                            else if (distanceToRight < distanceToTop && distanceToRight < distanceToBottom && distanceToRight < distanceToLeft)
                            {
                                appBarEdge = ABE.ABE_RIGHT;
                            }
                            else if (distanceToTop < distanceToBottom)
                            {
                                appBarEdge = ABE.ABE_TOP;
                            }
                            // Reads the caller's APPBARDATA, replaces only rc and uEdge, and
                            // writes it back, so the other fields the caller sent are preserved.
                            APPBARDATA readData = (APPBARDATA)Marshal.PtrToStructure(dataAddress, typeof(APPBARDATA));
                            readData.rc = new Rect()
                            {
                                bottom = Rectangle.Bottom,
                                left = Rectangle.Left,
                                right = Rectangle.Right,
                                top = Rectangle.Top,
                            };
                            readData.uEdge = appBarEdge;
                            Marshal.StructureToPtr(readData, dataAddress, true);
                            // Releases the mapping made by SHLockShared.
                            Shlwapi.SHUnlockShared(dataAddress);
                        }

                        result = (IntPtr)1;
                        break;
                    }

                case ABM.ABM_NEW:
                    {
                        // Stores the data sent with ABM_NEW and replies 1.
                        AppBars.Add(new ShellAppBar(abdata));
                        result = (IntPtr)1;
                        break;
                    }
                case ABM.ABM_QUERYPOS:
                    {
                        result = (IntPtr)1;
                        break;
                    }

                case ABM.ABM_REMOVE:
                    {
                        result = (IntPtr)1;
                        break;
                    }

                case ABM.ABM_SETPOS:
                    {
                        result = (IntPtr)1;
                        break;
                    }
                case ABM.ABM_SETSTATE:
                    {
                        result = (IntPtr)1;
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// The payload holds a 4-byte NIM code at offset 4 and the icon data structure at offset 8.
        /// The embedded cbSize chooses between two layouts, whose fields are copied into one
        /// ICONDATA. If cbSize matches neither layout, iconData keeps its default zero values and
        /// is still dispatched, with ID 0 and owner window 0.
        /// </summary>
        IntPtr HandleTrayMessage(COPYDATASTRUCT data)
        {
            ICONDATA iconData = new ICONDATA();
            long dataSize = data.cbData;
            // Rejects a null payload or one too short to hold the header plus the common base
            // structure, before anything is read from it.
            if (data.lpData == IntPtr.Zero || dataSize < 8 + Marshal.SizeOf(typeof(NID_BASE)))
            {
                return IntPtr.Zero;
            }

            NIM notifyMessage = (NIM)Marshal.ReadInt32(new IntPtr(data.lpData.ToInt64() + 4));

            NID_BASE nid = (NID_BASE)Marshal.PtrToStructure(new IntPtr(data.lpData.ToInt64() + 8), typeof(NID_BASE));
            // This layout has no balloon icon field, so hBalloonIcon stays zero.
            if (nid.cbSize == Marshal.SizeOf(typeof(NID_6W)))
            {
                // The base structure fit, but the full structure may not; the longer read is only
                // done once cbData covers it.
                if (dataSize < 8 + Marshal.SizeOf(typeof(NID_6W)))
                {
                    return IntPtr.Zero;
                }
                NID_6W oldNotifyIconData = (NID_6W)Marshal.PtrToStructure(new IntPtr(data.lpData.ToInt64() + 8), typeof(NID_6W));

                iconData.cbSize = oldNotifyIconData.cbSize;
                iconData.dwInfoFlags = oldNotifyIconData.dwInfoFlags;
                iconData.dwState = oldNotifyIconData.dwState;
                iconData.dwStateMask = oldNotifyIconData.dwStateMask;
                iconData.guidItem = oldNotifyIconData.guidItem;
                iconData.hIcon = oldNotifyIconData.hIcon;
                iconData.hwnd = oldNotifyIconData.hwnd;
                iconData.szInfo = oldNotifyIconData.szInfo;
                iconData.szInfoTitle = oldNotifyIconData.szInfoTitle;
                iconData.szTip = oldNotifyIconData.szTip;
                iconData.uCallbackMessage = oldNotifyIconData.uCallbackMessage;
                iconData.uFlags = oldNotifyIconData.uFlags;
                iconData.uID = oldNotifyIconData.uID;
                iconData.uTimeoutOrVersion = oldNotifyIconData.uTimeoutOrVersion;
            }
            else if (nid.cbSize == Marshal.SizeOf(typeof(NID_7W)))
            {
                if (dataSize < 8 + Marshal.SizeOf(typeof(NID_7W)))
                {
                    return IntPtr.Zero;
                }

                NID_7W newNotifyIconData = (NID_7W)Marshal.PtrToStructure(new IntPtr(data.lpData.ToInt64() + 8), typeof(NID_7W));

                iconData.cbSize = newNotifyIconData.cbSize;
                iconData.dwInfoFlags = newNotifyIconData.dwInfoFlags;
                iconData.dwState = newNotifyIconData.dwState;
                iconData.dwStateMask = newNotifyIconData.dwStateMask;
                iconData.guidItem = newNotifyIconData.guidItem;
                iconData.hBalloonIcon = newNotifyIconData.hBalloonIcon;
                iconData.hIcon = newNotifyIconData.hIcon;
                iconData.hwnd = newNotifyIconData.hwnd;
                iconData.szInfo = newNotifyIconData.szInfo;
                iconData.szInfoTitle = newNotifyIconData.szInfoTitle;
                iconData.szTip = newNotifyIconData.szTip;
                iconData.uCallbackMessage = newNotifyIconData.uCallbackMessage;
                iconData.uFlags = newNotifyIconData.uFlags;
                iconData.uID = newNotifyIconData.uID;
                iconData.uTimeoutOrVersion = newNotifyIconData.uTimeoutOrVersion;
            }

            // Each request is keyed by the owner window taken from the structure itself.
            // NIM_SETFOCUS is handled the same way as NIM_MODIFY. Unknown codes get reply 0.
            switch (notifyMessage)
            {
                case NIM.NIM_ADD:
                    {
                        return InternalAdd(iconData, new IntPtr(iconData.hwnd));
                    }
                case NIM.NIM_DELETE:
                    {
                        return InternalRemoveIcon(iconData, new IntPtr(iconData.hwnd));
                    }
                case NIM.NIM_MODIFY:
                    {
                        return InternalModifyIcon(iconData, new IntPtr(iconData.hwnd));
                    }
                case NIM.NIM_SETFOCUS:
                    {
                        return InternalModifyIcon(iconData, new IntPtr(iconData.hwnd));
                    }
                case NIM.NIM_SETVERSION:
                    {
                        return InternalSetVersion(iconData, new IntPtr(iconData.hwnd));
                    }
                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Rejects a payload that is missing or shorter than NOTIFYICONIDENTIFIER. When dwMessage
        /// equals 2, it replies MakeLong(16, 16), which is 0x00100010. Otherwise it replies the
        /// current cursor position packed with x in the low word and y in the high word. For
        /// example, a cursor at (300, 200) gives 300 | (200 &lt;&lt; 16) = 13107500, which is
        /// 0x00C8012C.
        /// </summary>
        IntPtr HandleIconIdentifierMessage(COPYDATASTRUCT data)
        {
            if (data.lpData == IntPtr.Zero || data.cbData < Marshal.SizeOf(typeof(NOTIFYICONIDENTIFIER)))
            {
                return IntPtr.Zero;
            }

            Point pt = CoreLib.Tools.MouseUtilities.GetMousePosition();
            byte[] autoBuf = new byte[data.cbData];

            NOTIFYICONIDENTIFIER notifyIconData = (NOTIFYICONIDENTIFIER)Marshal.PtrToStructure(data.lpData, typeof(NOTIFYICONIDENTIFIER));
            Marshal.Copy(data.lpData, autoBuf, 0, autoBuf.Length);

            if (notifyIconData.dwMessage == 2)
            {
                return (IntPtr)MakeLong(16, 16);
            }

            return (IntPtr)MakeLong(pt.x, pt.y);
        }

        /// <summary>
        /// Replies 1 without reading the payload.
        /// </summary>
        IntPtr HandleInproc(COPYDATASTRUCT data)
        {
            return (IntPtr)1;
        }

        /// <summary>
        /// Subscribes to Exited before setting EnableRaisingEvents. Setting EnableRaisingEvents can
        /// throw, for example when the process cannot be opened. In that case the subscription and
        /// list entry are undone, but the icon still gets added, and only an explicit removal or
        /// Clear takes it out. Exited is raised on a thread-pool thread.
        /// </summary>
        void AttachProcessExit(Process iconProcess)
        {
            if (iconProcess != null)
            {
                try
                {
                    Processes.Add(iconProcess);
                    iconProcess.Exited += OnIconProcessExited;
                    iconProcess.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("GizmoShell:Tray:AttachProcessExit:{0}", ex));

                    try
                    {
                        iconProcess.Exited -= OnIconProcessExited;
                        Processes.Remove(iconProcess);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reverses AttachProcessExit; any failure is only traced.
        /// </summary>
        void DetachProcessExit(Process iconProcess)
        {
            if (iconProcess != null)
            {
                try
                {
                    Processes.Remove(iconProcess);
                    iconProcess.Exited -= OnIconProcessExited;
                    iconProcess.EnableRaisingEvents = false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("GizmoShell:Tray:DetachProcessExit:{0}", ex));
                }
            }
        }

        /// <summary>
        /// Packs two values into one int, lowPart in bits 0 to 15 and highPart shifted to bit 16
        /// and up. For example, MakeLong(16, 16) = 16 | 1048576 = 1048592.
        /// </summary>
        int MakeLong(int lowPart, int highPart)
        {
            return lowPart | (highPart << 16);
        }

        /// <summary>
        /// Detaches every watched process first, so no Exited callback runs while icons are
        /// removed. It then removes every icon, raising the removed event for each. The two steps
        /// take the lock separately.
        /// </summary>
        void Clear()
        {
            lock (opLock)
            {
                foreach (Process process in Processes.ToArray())
                {
                    DetachProcessExit(process);
                }
            }

            lock (opLock)
            {
                foreach (ShellNotifyIcon trayIcon in TrayIcons.ToArray())
                {
                    InternalRemoveIcon(trayIcon);
                }
            }
        }

        #endregion

        #region Raise events

        /// <summary>
        /// Each subscriber is called asynchronously in its own thread-pool task. Handlers therefore
        /// run off the caller's thread and outside opLock, and one slow or failing handler does not
        /// block the others or the sender.
        /// </summary>
        void RaiseIconAdded(ShellNotifyIcon icon)
        {
            ShellNotifyIconEventDelegate eventHandle = ShellNotifyIconAdded;
            if (eventHandle != null)
            {
                Delegate[] eventSubscribers = eventHandle.GetInvocationList();
                foreach (ShellNotifyIconEventDelegate subscriber in eventSubscribers)
                {
                    // Each task calls one subscriber with the same icon instance. The tasks may
                    // run in any order, and an exception from a handler stays in its task and does
                    // not reach this method.
                    System.Threading.Tasks.Task.Run(() => subscriber(icon));
                }
            }
        }

        /// <summary>
        /// Same per-subscriber Task.Run dispatch as RaiseIconAdded.
        /// </summary>
        void RaiseIconRemoved(ShellNotifyIcon icon)
        {
            ShellNotifyIconEventDelegate eventHandle = ShellNotifyIconRemoved;
            if (eventHandle != null)
            {
                Delegate[] eventSubscribers = eventHandle.GetInvocationList();
                foreach (ShellNotifyIconEventDelegate subscriber in eventSubscribers)
                {
                    System.Threading.Tasks.Task.Run(() => subscriber(icon));
                }
            }
        }

        /// <summary>
        /// Same per-subscriber Task.Run dispatch as RaiseIconAdded.
        /// </summary>
        void RaiseIconUpdated(ShellNotifyIcon icon)
        {
            ShellNotifyIconEventDelegate eventHandle = ShellNotifyIconUpdated;
            if (eventHandle != null)
            {
                Delegate[] eventSubscribers = eventHandle.GetInvocationList();
                foreach (ShellNotifyIconEventDelegate subscriber in eventSubscribers)
                {
                    System.Threading.Tasks.Task.Run(() => subscriber(icon));
                }
            }
        }

        /// <summary>
        /// Same per-subscriber Task.Run dispatch as RaiseIconAdded.
        /// </summary>
        void RaiseIconVersionSet(ShellNotifyIcon icon)
        {
            ShellNotifyIconEventDelegate eventHandle = ShellNotifyIconVersionSet;
            if (eventHandle != null)
            {
                Delegate[] eventSubscribers = eventHandle.GetInvocationList();
                foreach (ShellNotifyIconEventDelegate subscriber in eventSubscribers)
                {
                    System.Threading.Tasks.Task.Run(() => subscriber(icon));
                }
            }
        }

        /// <summary>
        /// Unlike the icon events, this handler runs synchronously on the window thread, before the
        /// window procedure handles the message.
        /// </summary>
        void RaiseTrayWindowMessage(ref Message m)
        {
            if (TaryWindowMessage != null)
            {
                TaryWindowMessage(m);
            }
        }

        #endregion

        #region Callback

        /// <summary>
        /// Runs on a thread-pool thread when a watched owner process exits. It removes that
        /// process's icons and then stops watching it, all under opLock. Any exception is traced
        /// rather than rethrown.
        /// </summary>
        void OnIconProcessExited(object sender, EventArgs e)
        {
            try
            {
                lock (opLock)
                {
                    Process iconProcess = (Process)sender;
                    foreach (ShellNotifyIcon icon in TrayIcons.ToArray())
                    {
                        // Icons with ProcessId 0 are removed on the exit of any watched process,
                        // not only the one that raised the event.
                        if (icon.ProcessId == iconProcess.Id || icon.ProcessId == 0)
                        {
                            InternalRemoveIcon(icon);
                        }
                    }

                    DetachProcessExit(iconProcess);
                }
            }
            catch (Exception ex)
            {
                Trace.Write(string.Format("GizmoShell:Tray:AttachProcessExit:{0}", ex));
            }
        }

        /// <summary>
        /// Shared by all five windows. Every message from WM_CREATE onward is first passed to
        /// TaryWindowMessage. A WM_COPYDATA whose code has a handler returns that handler's result
        /// directly, without calling DefWindowProc. Every other message, including WM_COPYDATA with
        /// an unknown code, ends in DefWindowProc.
        /// </summary>
        IntPtr Shell_TrayWnd_WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            WM eMsg = (WM)msg;

            #region handling other windows messages
            #region Create
            if (eMsg == WM.WM_CREATE)
            {
                windowCreated = true;
                return User32.DefWindowProc(hWnd, msg, wParam, lParam);
            }
            // Messages sent before the first WM_CREATE, such as WM_NCCREATE, go to DefWindowProc.
            // Creation depends on this, because WM_NCCREATE must return nonzero for the window to
            // be created.
            if (!windowCreated)
            {
                return User32.DefWindowProc(hWnd, msg, wParam, lParam);
            }
            #endregion

            Message message = Message.Create(hWnd, (int)msg, wParam, lParam);
            RaiseTrayWindowMessage(ref message);

            #region Close
            //if the tray window gets closed then remove the icons in our list.
            if (eMsg == WM.WM_CLOSE && hWnd == Handle)
            {
                // Clears icons and watched processes, then falls through to DefWindowProc, which
                // destroys the window on WM_CLOSE.
                Clear();
            }
            #endregion

            #region Messages for tray

            if (eMsg == WM.WM_COPYDATA)
            {
                // For WM_COPYDATA, lParam points to the sender's COPYDATASTRUCT, and dwData holds
                // the request code used for dispatch.
                COPYDATASTRUCT dataStructure = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                TRAY_MESSAGE apiCode = (TRAY_MESSAGE)dataStructure.dwData.ToInt32();
                switch (apiCode)
                {
                    case TRAY_MESSAGE.TMSG_IDENTIFY:
                        {
                            return HandleTrayMessage(dataStructure);
                        }
                    case TRAY_MESSAGE.TMSG_APPBAR:
                        {
                            return HandleAppBarrMessage(dataStructure);
                        }
                    case TRAY_MESSAGE.TMSG_INPROC:
                        {
                            return HandleInproc(dataStructure);
                        }
                    case TRAY_MESSAGE.TMSG_NOTIFYICONIDENTIFIER:
                        {
                            return HandleIconIdentifierMessage(dataStructure);
                        }
                    default:
                        {
                            Trace.WriteLine(string.Format("ShellTray:Unhaneled WM_COPYDATA Message {0}", eMsg));
                            break;
                        }
                }
            }
            #endregion

            #region tray show window

            // Runs for all five windows. lParam points to the WINDOWPOS that the system is about
            // to apply, so writing hwndInsertAfter back changes where the window lands in the
            // z-order; this only matters when SWP_NOZORDER is not set.
            if (msg == CommonHeaders.WM_WINDOWPOSCHANGING)
            {
                //keep the tray window at the bottom of the z-order (HWND_BOTTOM)
                WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                pos.hwndInsertAfter = (IntPtr)1;
                Marshal.StructureToPtr(pos, lParam, true);
            }

            #endregion

            #endregion

            return User32.DefWindowProc(hWnd, msg, wParam, lParam);
        }

        #endregion
    }
}
