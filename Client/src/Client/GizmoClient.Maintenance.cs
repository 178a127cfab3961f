namespace Client
{
    public sealed partial class GizmoClient
    {
        /// <summary>
        /// The server puts the host into maintenance, where security is off and the turn-off countdown stops, or
        /// takes it out of it the way the tray icon does.
        /// </summary>
        internal void SetMaintenance(bool isEnabled)
        {
            if (!isEnabled)
            {
                DisableMaintenanceAsync().GetAwaiter().GetResult();
                return;
            }

            lock (_maintenanceOpLock)
            {
                if (IsInMaintenance)
                    return;

                IsInMaintenance = true;
                DeactivateSecurityProfile(false, false);
                InitShutdownTimer();
            }
        }
    }
}
