/*
 * Mounts a VirtualDrive over a temporary folder and checks each answer both through the events it
 * handles and against the real files underneath. ServesAFolder walks a whole lifecycle: volume
 * size, create, allocate, write, read, list, rename, delete and unmount. RefusesWhatItCannotServe
 * checks the error codes for a read-only drive, a missing file and an allocation too large for the
 * volume. The third test checks that restarting a listing closes the enumeration context it
 * replaces. Each helper raises one event, asserts a zero ResultCode and returns the file context
 * the drive stored in the event.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using callback.CBFSConnect;
using CyClone.Core;
using CyClone.VFS;
using Xunit;

namespace Tests
{
    // Each test plays the driver's part: it raises the requests the OS would route to the mounted drive
    // and passes back the contexts the drive hands out.
    public class VirtualDriveTests : IDisposable
    {
        /// <summary>
        /// The Windows directory attribute and the read and write bits of DesiredAccess, as the
        /// tests pass them.
        /// </summary>
        private const int DirectoryAttribute = 0x10, ReadAccess = 0x1, WriteAccess = 0x2;
        /// <summary>
        /// xUnit makes one instance per test, so each test gets a fresh temp folder, which Dispose
        /// removes with its contents.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("vfs-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ServesAFolder()
        {
            var drive = new VirtualDrive(new IcyDirectoryInfo(folder), StorageType.stFile, 1, false);
            // Both mount points are siblings of the served folder; the lookup through the second
            // one finds the Cbfs that serves the drive.
            drive.AddMountPoint(folder + "-a");
            drive.AddMountPoint(folder + "-b");
            drive.Mount();
            var cbfs = Cbfs.GetByMountingPoint(folder + "-b");
            var size = new CbfsGetVolumeSizeEventArgs();
            cbfs.Raise(size);
            Assert.Equal((2048, 2048, 1), (size.TotalSectors, size.AvailableSectors, drive.VolumeSize));

            // The directory context is closed at once; only the directory's existence matters for
            // the file created next.
            Close(cbfs, Create(cbfs, @"\dir", DirectoryAttribute));
            var file = Create(cbfs, @"\dir\a.txt", 0);
            // AllocationSize 5 matches the five bytes written next.
            var allocate = new CbfsSetAllocationSizeEventArgs { FileContext = file, AllocationSize = 5 };
            cbfs.Raise(allocate);
            Assert.Equal(0, allocate.ResultCode);
            Write(cbfs, file, "hello");
            Close(cbfs, file);

            // Reopening after the close shows the bytes were kept in the folder, not only in the
            // closed context.
            file = Open(cbfs, @"\dir\a.txt", 0, ReadAccess);
            Assert.Equal("hello", Read(cbfs, file));
            Close(cbfs, file);

            // The same event object is raised twice. The first call returns the single file and
            // sets EnumerationContext; the second reuses that context and reports FileFound false
            // once the listing is exhausted.
            var list = new CbfsEnumerateDirectoryEventArgs { DirectoryName = @"\dir", Mask = "*" };
            cbfs.Raise(list);
            Assert.Equal((true, "a.txt", 5L), (list.FileFound, list.FileName, list.Size));
            cbfs.Raise(list);
            Assert.False(list.FileFound);
            var endList = new CbfsCloseDirectoryEnumerationEventArgs { EnumerationContext = list.EnumerationContext };
            cbfs.Raise(endList);
            Assert.Equal(0, endList.ResultCode);

            // The directory is renamed first, so the file's rename has to use its new path under
            // \moved.
            Rename(cbfs, @"\dir", @"\moved");
            Rename(cbfs, @"\moved\a.txt", @"\moved\b.txt");
            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "moved", "b.txt")));

            // Delete runs the helper's sequence: ask, close with DeleteFile set, then delete
            // through the same context.
            Delete(cbfs, Open(cbfs, @"\moved\b.txt", 0, ReadAccess));
            var directory = Open(cbfs, @"\moved", DirectoryAttribute, ReadAccess);
            var empty = new CbfsIsDirectoryEmptyEventArgs { DirectoryContext = directory };
            cbfs.Raise(empty);
            Assert.True(empty.IsEmpty);
            Delete(cbfs, directory);
            Assert.Empty(Directory.GetFileSystemEntries(folder));

            drive.Unmount(false);
            Assert.False(drive.IsMounted);
            // After Unmount, lookups by either mount point return null.
            Assert.Null(Cbfs.GetByMountingPoint(folder + "-a"));
            Assert.Null(Cbfs.GetByMountingPoint(folder + "-b"));
        }

        [Fact]
        public void RefusesWhatItCannotServe()
        {
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            // Built from the folder alone, the drive refuses write access, as the next open shows.
            var readOnly = new VirtualDrive(new IcyDirectoryInfo(folder));
            readOnly.AddMountPoint(folder + "-r");
            readOnly.Mount();
            var cbfs = Cbfs.GetByMountingPoint(folder + "-r");
            var write = new CbfsOpenFileEventArgs { FileName = @"\a.txt", DesiredAccess = WriteAccess };
            cbfs.Raise(write);
            Assert.Equal(5, write.ResultCode);  // ERROR_ACCESS_DENIED
            var missing = new CbfsOpenFileEventArgs { FileName = @"\missing.txt", DesiredAccess = ReadAccess };
            cbfs.Raise(missing);
            Assert.Equal(2, missing.ResultCode);  // ERROR_FILE_NOT_FOUND
            readOnly.Unmount(false);

            // The same four arguments as in ServesAFolder give a writable drive.
            var drive = new VirtualDrive(new IcyDirectoryInfo(folder), StorageType.stFile, 1, false);
            // 8192 is rejected by the setter itself, before anything is mounted.
            Assert.Throws<ArgumentOutOfRangeException>(() => drive.SectorSize = 8192);
            drive.AddMountPoint(folder + "-w");
            drive.Mount();
            cbfs = Cbfs.GetByMountingPoint(folder + "-w");
            cbfs.Raise(new CbfsGetVolumeSizeEventArgs());
            var file = Open(cbfs, @"\a.txt", 0, ReadAccess | WriteAccess);
            // Two MiB is more than this volume holds, so the drive answers ERROR_DISK_FULL.
            var grow = new CbfsSetAllocationSizeEventArgs { FileContext = file, AllocationSize = 2 * 1024 * 1024 };
            cbfs.Raise(grow);
            Assert.Equal(0x70, grow.ResultCode);  // ERROR_DISK_FULL
            Close(cbfs, file);
            // The file keeps its one-byte length, so the refused allocation changed nothing on
            // disk.
            Assert.Equal(1, new FileInfo(Path.Combine(folder, "a.txt")).Length);
            drive.Unmount(false);
        }

        [Fact]
        public void RestartedListingClosesTheContextItReplaces()
        {
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
            var drive = new VirtualDrive(new IcyDirectoryInfo(folder));
            drive.AddMountPoint(folder + "-e");
            drive.Mount();
            var cbfs = Cbfs.GetByMountingPoint(folder + "-e");
            var list = new CbfsEnumerateDirectoryEventArgs { DirectoryName = @"\", Mask = "*" };
            cbfs.Raise(list);
            // EnumerationContext is a GCHandle to the enumeration object; the test keeps that
            // object to inspect it after the restart replaces it.
            var replaced = (IEnumerationContext)GCHandle.FromIntPtr(list.EnumerationContext).Target;
            // Raising the same event with Restart set, and the old context still in it, asks the
            // drive to begin the listing again.
            list.Restart = true;
            cbfs.Raise(list);
            Assert.True(list.FileFound);
            Assert.Null(replaced.FindNextEntry());  // closed, though one entry was left
            cbfs.Raise(new CbfsCloseDirectoryEnumerationEventArgs { EnumerationContext = list.EnumerationContext });
            drive.Unmount(false);
        }

        /// <summary>
        /// Makes a directory when attributes carry 0x10, otherwise a file.
        /// </summary>
        private static IntPtr Create(Cbfs cbfs, string name, int attributes)
        {
            var e = new CbfsCreateFileEventArgs { FileName = name, Attributes = attributes };
            cbfs.Raise(e);
            Assert.Equal(0, e.ResultCode);
            return e.FileContext;
        }

        private static IntPtr Open(Cbfs cbfs, string name, int attributes, int access)
        {
            var e = new CbfsOpenFileEventArgs { FileName = name, Attributes = attributes, DesiredAccess = access };
            cbfs.Raise(e);
            Assert.Equal(0, e.ResultCode);
            return e.FileContext;
        }

        /// <summary>
        /// deleteFile marks this as the close that comes before deletion, as Delete uses it.
        /// </summary>
        private static void Close(Cbfs cbfs, IntPtr context, bool deleteFile = false)
        {
            var e = new CbfsCloseFileEventArgs { FileContext = context, DeleteFile = deleteFile };
            cbfs.Raise(e);
            Assert.Equal(0, e.ResultCode);
        }

        // As the driver deletes: ask, close with the delete pending, then delete through the context.
        private static void Delete(Cbfs cbfs, IntPtr context)
        {
            // Raised without a file context; the test only needs the drive to allow the deletion.
            var ask = new CbfsCanFileBeDeletedEventArgs();
            cbfs.Raise(ask);
            Assert.True(ask.CanBeDeleted);
            Close(cbfs, context, deleteFile: true);
            var e = new CbfsDeleteFileEventArgs { FileContext = context };
            cbfs.Raise(e);
            Assert.Equal(0, e.ResultCode);
        }

        private static void Rename(Cbfs cbfs, string name, string newName)
        {
            var e = new CbfsRenameOrMoveFileEventArgs { FileName = name, NewFileName = newName };
            cbfs.Raise(e);
            Assert.Equal(0, e.ResultCode);
        }

        // The data goes through a pinned buffer, as the driver passes it.
        private static void Write(Cbfs cbfs, IntPtr context, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            var e = new CbfsWriteFileEventArgs { FileContext = context, Buffer = pin.AddrOfPinnedObject(), BytesToWrite = data.Length };
            cbfs.Raise(e);
            // The pin is freed as soon as Raise returns, so the drive has to take the bytes during
            // the call.
            pin.Free();
            Assert.Equal(0, e.ResultCode);
            Assert.Equal(data.Length, e.BytesWritten);
        }

        private static string Read(Cbfs cbfs, IntPtr context)
        {
            // 64 bytes is enough for the short texts these tests write; BytesRead limits the
            // decoding to what was actually read.
            var data = new byte[64];
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            var e = new CbfsReadFileEventArgs { FileContext = context, Buffer = pin.AddrOfPinnedObject(), BytesToRead = data.Length };
            cbfs.Raise(e);
            pin.Free();
            Assert.Equal(0, e.ResultCode);
            return Encoding.UTF8.GetString(data, 0, (int)e.BytesRead);
        }
    }
}
