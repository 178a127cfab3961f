using System;

namespace Win32API.Headers
{
    /// <summary>
    /// Each value is a single bit, so they combine with OR into one flags word.
    /// </summary>
    [Flags]
    public enum StartupFlags : uint
    {
        /// <summary>
        /// The wShowWindow member contains additional information for the task to use when
        /// its main window is initially displayed (STARTF_USESHOWWINDOW)
        /// </summary>
        UseShowWindow = 0x0001,

        /// <summary>
        /// The dwXSize and dwYSize members contain additional information for the task to use
        /// when its main window is first created (STARTF_USESIZE)
        /// </summary>
        UseSize = 0x0002,

        /// <summary>
        /// The dwX and dwY members contain additional information for the task to use
        /// when its main window is first created. (STARTF_USEPOSITION)
        /// </summary>
        UsePosition = 0x0004,

        /// <summary>
        /// The dwXCountChars and dwYCountChars members contain additional information for the
        /// task to use when creating its character-mode child windows, such as console windows,
        /// command windows, or edit controls. (STARTF_USECOUNTCHARS)
        /// </summary>
        UseCountChars = 0x0008,

        /// <summary>
        /// The dwFillAttribute member contains additional information. (STARTF_USEFILLATTRIBUTE)
        /// </summary>
        UseFillAttribute = 0x0010,

        /// <summary>
        /// The process should be run in full-screen mode. (STARTF_RUNFULLSCREEN)
        /// </summary>
        RunFullScreen = 0x0020,
        /// <summary>
        /// This value sits between RunFullScreen and ForceOffFeedback as its own bit, 0x40.
        /// </summary>
        ForceOnFeedback = 0x0040,

        /// <summary>
        /// The cursor is forced off while the process is starting.（STARTF_FORCEOFFFEEDBACK)
        /// </summary>
        ForceOffFeedback = 0x0080,

        /// <summary>
        /// The hStdInput, hStdOutput, and hStdError members contain additional information.
        /// If this flag is specified when CreateProcess is called, the standard handles of
        /// the child process are the handles specified. These handles must be inheritable
        /// and the bInheritHandles parameter to CreateProcess must be TRUE for the child
        /// process to inherit the handles.（STARTF_USESTDHANDLES)
        /// </summary>
        UseStdHandles = 0x0100,

        /// <summary>
        /// Used to indicate an shell hot key.
        /// </summary>
        UseHotkey = 0x0200
    }
}
