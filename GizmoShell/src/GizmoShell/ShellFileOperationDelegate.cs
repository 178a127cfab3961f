/*
 * Signature for a shell file operation taking source and destination path arrays, an FO kind and
 * an owner window handle, and returning bool.
 */
using DataInterfaces;
using System;
using Win32API.Headers.Shell32.Enumerations;

namespace GizmoShell
{
    public delegate bool ShellFileOperationDelegate(
        string[] pFrom,
        string[] pTo,
        FO opType,
        IntPtr dialogOwner
        );
}
