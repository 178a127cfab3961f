/*
 * Each request fills an event-args object and passes it to Raise on the Cbfs serving V:. Answers
 * come back in that object's fields. Each opened file or enumeration is closed by raising a close
 * with the context its open returned.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using callback.CBFSConnect;
using CyClone.Core;
using CyClone.VFS;

// Mounts the folder named on the command line and, playing the driver's part through the stand-in,
// lists the root, reads the first file, writes a new file and renames it.
if (args.Length != 1 || !Directory.Exists(args[0]))
{
  Console.WriteLine("usage: VfsExample <folder>");
  return 1;
}

var drive = new VirtualDrive(new IcyDirectoryInfo(args[0]), StorageType.stFile, 1024, false) { Label = "EXAMPLE" };
drive.AddMountPoint("V:");
// Cbfs.GetByMountingPoint finds the drive only by the point added here, so adding the point and
// mounting come before that lookup.
drive.Mount();
// The OS routes requests for V: to the drive mounted there.
var cbfs = Cbfs.GetByMountingPoint("V:");

var size = new CbfsGetVolumeSizeEventArgs();
cbfs.Raise(size);
var label = new CbfsGetVolumeLabelEventArgs();
cbfs.Raise(label);
Console.WriteLine($"V: {label.Buffer}, {size.TotalSectors} sectors, {size.AvailableSectors} free");

string firstFile = List();

// List returns null when the root holds no file, only folders or nothing, and then the read is
// skipped.
if (firstFile != null)
{
  var open = new CbfsOpenFileEventArgs { FileName = @"\" + firstFile, DesiredAccess = 0x1 };
  cbfs.Raise(open);
  var text = new byte[200];
  // Pinning keeps the array at the address passed in Buffer while Raise fills it; the handle is
  // freed right after.
  var pin = GCHandle.Alloc(text, GCHandleType.Pinned);
  var read = new CbfsReadFileEventArgs { FileContext = open.FileContext, Buffer = pin.AddrOfPinnedObject(), BytesToRead = text.Length };
  cbfs.Raise(read);
  pin.Free();
  cbfs.Raise(new CbfsCloseFileEventArgs { FileContext = open.FileContext });
  // Only BytesRead bytes are decoded, so a 50-byte file prints 50 bytes and a longer one is cut at
  // 200.
  Console.WriteLine($"read {firstFile} ({read.BytesRead} bytes, result {read.ResultCode}): {Encoding.UTF8.GetString(text, 0, (int)read.BytesRead).TrimEnd()}");
}

var create = new CbfsCreateFileEventArgs { FileName = @"\vfs-example.txt" };
cbfs.Raise(create);
var data = Encoding.UTF8.GetBytes("written through the virtual drive");
var dataPin = GCHandle.Alloc(data, GCHandleType.Pinned);
var write = new CbfsWriteFileEventArgs { FileContext = create.FileContext, Buffer = dataPin.AddrOfPinnedObject(), BytesToWrite = data.Length };
cbfs.Raise(write);
dataPin.Free();
cbfs.Raise(new CbfsCloseFileEventArgs { FileContext = create.FileContext });
Console.WriteLine($"wrote \\vfs-example.txt ({write.BytesWritten} bytes, result {write.ResultCode})");

var rename = new CbfsRenameOrMoveFileEventArgs { FileName = @"\vfs-example.txt", NewFileName = @"\vfs-example-renamed.txt" };
cbfs.Raise(rename);
Console.WriteLine($"renamed it to \\vfs-example-renamed.txt (result {rename.ResultCode})");

List();
drive.Unmount(false);
return 0;

// Lists the root as the driver enumerates it, returning the first file's name.
string List()
{
  string first = null;
  var list = new CbfsEnumerateDirectoryEventArgs { DirectoryName = @"\", Mask = "*" };
  Console.WriteLine("V:\\");
  // Raise is called again on the same args object for each next entry until FileFound comes back
  // false; its EnumerationContext is then passed to the close.
  for (cbfs.Raise(list); list.FileFound; cbfs.Raise(list))
  {
    bool isDirectory = (list.Attributes & 0x10) != 0;
    Console.WriteLine(isDirectory ? $"  {list.FileName}\\" : $"  {list.FileName}  {list.Size} bytes");
    // Folders leave first null, so the first plain file listed is the one kept.
    first ??= isDirectory ? null : list.FileName;
  }
  cbfs.Raise(new CbfsCloseDirectoryEnumerationEventArgs { EnumerationContext = list.EnumerationContext });
  return first;
}
