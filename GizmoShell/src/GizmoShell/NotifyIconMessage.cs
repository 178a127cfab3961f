namespace GizmoShell
{
    /// <summary>
    /// The events a notify icon's owner receives in its callback message: mouse messages and the
    /// NIN_* notifications.
    /// </summary>
    public enum NotifyIconMessage
    {
        ContextMenu = 0x007B,                   // WM_CONTEXTMENU
        MouseMove = 0x0200,                     // WM_MOUSEMOVE
        LeftButtonDown = 0x0201,                // WM_LBUTTONDOWN
        LeftButtonUp = 0x0202,                  // WM_LBUTTONUP
        LeftButtonDoubleClick = 0x0203,         // WM_LBUTTONDBLCLK
        RightButtonDown = 0x0204,               // WM_RBUTTONDOWN
        RightButtonUp = 0x0205,                 // WM_RBUTTONUP
        RightButtonDoubleClick = 0x0206,        // WM_RBUTTONDBLCLK
        BalloonTipClosed = 0x0403,              // NIN_BALLOONHIDE
        BalloonHideReasonUserCanceled = 0x0404, // NIN_BALLOONTIMEOUT
        BalloonTipClicked = 0x0405,             // NIN_BALLOONUSERCLICK
        MouseHover = 0x0406,                    // NIN_POPUPOPEN
        MouseLeave = 0x0407                     // NIN_POPUPCLOSE
    }
}
