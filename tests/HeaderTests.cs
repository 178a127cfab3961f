using System.Runtime.InteropServices;
using Win32API.Headers;
using Xunit;

namespace Tests
{
    public class HeaderTests
    {
        [Fact]
        public void ShellItemId_ReadFromNativeMemory_GivesTheItemSizeAndItsFirstByte()
        {
            // A 5-byte item (a two-byte size, then its data), padded so a wider read stays in the buffer.
            var item = new byte[16];
            item[0] = 5;
            item[2] = 0x42;
            var pin = GCHandle.Alloc(item, GCHandleType.Pinned);
            var read = Marshal.PtrToStructure<SHITEMID>(pin.AddrOfPinnedObject());
            pin.Free();
            Assert.Equal((5, 0x42), ((int)read.cb, (int)read.abID));
        }
    }
}
