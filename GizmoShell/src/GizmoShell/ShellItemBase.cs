using System;

using SharedLib;

namespace GizmoShell
{
    /// <summary>
    ///     This class serves as the base for Shell entities such as files and icons.
    /// </summary>
    public class ShellItemBase : PropertyChangedBase, IShellItemBase
    {
        /// <summary>
        ///     Notifies of updates to the Shell item.
        /// </summary>
        public event EventHandler Update;

        /// <summary>
        ///     Raises the item's <see cref="Update"/> event.
        /// </summary>
        protected void RaiseUpdateEvent()
        {
            // The null-conditional call skips raising the event when no handler is attached, so
            // Refresh works without subscribers.
            Update?.Invoke(this, new EventArgs());
        }
    }
}
