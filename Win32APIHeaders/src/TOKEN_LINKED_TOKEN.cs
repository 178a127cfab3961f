/*
 * Native record holding one pointer-sized handle to another token.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_LINKED_TOKEN
    {
       public IntPtr LinkedToken;
    }
}
