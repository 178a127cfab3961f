using System;

namespace Gizmo.DAL.Entities
{
    [Flags]
    public enum AppOptionType
    {
        HaltOnError = 1,
    }

    [Flags]
    public enum PersonalUserFileOptionType
    {
        CleanUp = 1,
        Storable = 2,
        IncludeSubfolders = 4,
    }

    /// <summary>
    /// Any value other than <see cref="StartImmediately"/> activates the file when its executable starts.
    /// </summary>
    public enum PersonalFileActivationType
    {
        StartImmediately = 0,
    }

    [Flags]
    public enum TaskJunctionOptionType
    {
        TerminatOnAppExit = 1,
    }

    [Flags]
    public enum TaskProcessOptionType
    {
        WaitForTermination = 1,
        HideWindow = 2,
    }

    [Flags]
    public enum TaskNotificationOptionType
    {
        StopOnClose = 1,
    }
}
