using System;
using System.Runtime.InteropServices;

// DO NOT RENAME NAMESPACE, OTHERWISE IT WILL BREAK STUFF.
namespace Win32API.Headers
{
    /// <summary>
    /// Control is followed by pointer fields, so the layout matches only the absolute form, not a
    /// self-relative descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        public byte Revision;
        public byte Sbz1;

        public SecurityDescriptorControlFlags Control;
        public IntPtr Owner;
        public IntPtr Group;
        public IntPtr Sacl;
        public IntPtr Dacl;
    }
}
