using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

using Win32API.Com.Shell32;
using Win32API.Headers.Shell32.Enumerations;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Headers.Shlobj.Defenitions;
using Win32API.Modules;
using static Win32API.Win32;

namespace GizmoShell
{
    /// <summary>
    ///     This class contains properties describing a file system item, such as the display icon, file name,
    ///     date/time attributes, and item handlers.
    /// </summary>
    public class ShellFileInfo : ShellItemBase
    {
        #region Privates

        private string typeName;
        private string fullPath;
        private string fileName;
        private string displayName;
        private string toolTip;

        private int iconIndex;

        private bool isVirtual;

        private nint pidl;
        private nint listHandle;

        #endregion
        #region Ctor

        /// <summary>
        ///     Initializes a file item based on the supplied file name. This file must physically
        ///     reside on disk.
        /// </summary>
        /// <param name="fileName"></param>
        public ShellFileInfo(string fileName)
        {
            IsVirtual = false;
            // For a path the shell cannot parse, Refresh leaves only fullPath set, and Pidl,
            // IconIndex and ListHandle stay zero.
            Refresh(fileName);
        }

        /// <summary>
        ///     Initializes a virtual file item using the supplied constant. Virtual items may include
        ///     control panel parts, special folders, and other "non-physical" files that reside
        ///     in the shell's namespace.
        /// </summary>
        /// <param name="type"></param>
        /// <exception cref="Exception"></exception>
        public ShellFileInfo(CSIDL type)
        {
            // Stored before the PIDL lookup, so VirtualType holds the requested constant even when
            // the constructor throws.
            VirtualType = type;
            IsVirtual = true;
            var pIdl = IntPtr.Zero;
            // The out PIDL stays zero when the shell has no location for this constant, and that
            // case leads to the exception below.
            Shell32.SHGetFolderLocation(IntPtr.Zero, type, IntPtr.Zero, 0, out pIdl);
            if (pIdl != IntPtr.Zero)
            {
                Refresh(pIdl);
                return;
            }
            throw new Exception("Virtual Item PIDL could not be obtained.");
        }

        #endregion
        #region Public Properties

        /// <summary>
        ///     Gets the display name of the file. If the file is supplied as virtual, this property
        ///     is thus populated.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            protected set
            {
                displayName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the simple name of the file.
        /// </summary>
        public string FileName
        {
            get
            {
                // Derived from fullPath on each read when a path exists, so a value assigned
                // through the setter is replaced. For "C:\\a\\b.txt" this gives "b.txt".
                if (fullPath != null)
                {
                    fileName = Path.GetFileName(fullPath);
                }
                
                return fileName;
            }
            protected set
            {
                fileName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the Windows shell type name (e.g., "Folder", "Partition", "Rich Text Format File",
        ///     etc.) for the shell file item.
        /// </summary>
        public string TypeName
        {
            get
            {
                return typeName;
            }
            protected set
            {
                typeName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the fully-qualified path of the file.
        /// </summary>
        public string FullPath
        {
            get
            {
                return fullPath;
            }
            protected set
            {
                fullPath = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the file extension based on the item's filename.
        /// </summary>
        public string Extenstion
        {
            get
            {

                // Virtual items return an empty string even when a path was resolved for them.
                if (IsVirtual)
                {
                    return string.Empty;
                }
                try
                {
                    // A null FullPath yields null, not an empty string.
                    return Path.GetExtension(FullPath);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        ///     Gets the item's small icon.
        /// </summary>
        public ImageSource SmallIcon
        {
            get
            {
                return GetIconInternal(IconIndex, SHIL.SHIL_SMALL);
            }
        }

        /// <summary>
        ///     Gets the item's large icon.
        /// </summary>
        public ImageSource LargeIcon
        {
            get
            {
                return GetIconInternal(IconIndex, SHIL.SHIL_LARGE);
            }
        }

        /// <summary>
        ///     Gets the item's extra-large icon.
        /// </summary>
        public ImageSource ExtraLargeIcon
        {
            get
            {
                return GetIconInternal(IconIndex, SHIL.SHIL_EXTRALARGE);
            }
        }

        /// <summary>
        ///     Gets the item's jumbo icon, it exists.
        /// </summary>
        public ImageSource JumboIcon
        {
            get
            {
                return GetIconInternal(IconIndex, SHIL.SHIL_JUMBO);
            }
        }

        /// <summary>
        ///     Gets the shell info tip text for the item.
        /// </summary>
        public string ToolTip
        {
            get
            {
                IShellFolder objShellFolder = null;
                IntPtr pQuery = IntPtr.Zero;
                // The cached tip is reused only for virtual items. For file items the lookup runs
                // again on every read while the cached tip is blank.
                if (!IsVirtual)
                {
                    if (string.IsNullOrWhiteSpace(toolTip))
                    {
                        IntPtr pRelative = (IntPtr)0;
                        IntPtr pShellFolder = (IntPtr)0;
                        // Binds to the parent folder; pRelative is the child-relative PIDL that
                        // GetUIObjectOf expects.
                        Shell32.SHBindToParent(Pidl, Shlwapi.IID_IShellFolder, out pShellFolder, ref pRelative);
                        if (pShellFolder != (IntPtr)0)
                        {
                            // Create managed object for IShellFolder;
                            // Get IQueryInfo interface of specified file.
                            objShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(pShellFolder, typeof(IShellFolder));
                            Marshal.Release(pShellFolder);
                            if (objShellFolder != null)
                            {
                                objShellFolder.GetUIObjectOf(IntPtr.Zero,
                                    1, new IntPtr[] { pRelative},
                                        ref Shlwapi.IID_IQueryInfo,
                                        IntPtr.Zero,
                                        out pQuery);
                            }
                        }
                    }
                    
                } 
                else if (IsVirtual & string.IsNullOrWhiteSpace(toolTip))
                {
                    // Get desktop folder
                    IntPtr pShellFolder;
                    // Virtual PIDLs come from SHGetFolderLocation and are relative to the desktop,
                    // so the desktop folder resolves them directly.
                    Shell32.SHGetDesktopFolder(out pShellFolder);
                    if (pShellFolder != IntPtr.Zero)
                    {
                        // Create managed object for IShellFolder;
                        // Get IQueryInfo interface of specified file.
                        objShellFolder = (IShellFolder)Marshal.GetTypedObjectForIUnknown(pShellFolder, typeof(IShellFolder));
                        Marshal.Release(pShellFolder);
                        if (objShellFolder != null)
                        {
                            objShellFolder.GetUIObjectOf(IntPtr.Zero, 1, new IntPtr[] { Pidl }, ref Shlwapi.IID_IQueryInfo, IntPtr.Zero, out pQuery);
                        }
                    }
                }

                if (pQuery != IntPtr.Zero)
                {
                    IQueryInfo objQuery = (IQueryInfo)Marshal.GetTypedObjectForIUnknown(pQuery,
                        typeof(IQueryInfo));
                    Marshal.Release(pQuery);
                    string tip = null;
                    // The fast tip is tried first, and the slow tip is requested only when it
                    // comes back blank.
                    objQuery.GetInfoTip(QITIPF.QITIPF_DEFAULT, out tip);
                    if (string.IsNullOrWhiteSpace(tip))
                    {
                        objQuery.GetInfoTip(QITIPF.QITIPF_USESLOWTIP, out tip);
                    }
                    // Release IShellFolder and IQueryInfo objects
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objShellFolder);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objQuery);
                    // Show tip text
                    this.toolTip = tip;
                }
                else if (objShellFolder != null)
                {
                    Marshal.ReleaseComObject(objShellFolder);
                }
                // Returns the last tip found, or the cached value when no IQueryInfo could be
                // obtained.
                return toolTip;
            }
            protected set
            {
                toolTip = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Determines if this file item is virtual.
        /// </summary>
        public bool IsVirtual
        {
            get
            {
                return isVirtual;
            }
            protected set
            {
                isVirtual = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the item's PIDL.
        /// </summary>
        public IntPtr Pidl
        {
            get
            {
                return pidl;
            }
            protected set
            {
                pidl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the item's shell icon index.
        /// </summary>
        public int IconIndex
        {
            get
            {
                return iconIndex;
            }
            protected set
            {
                iconIndex = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the item's shell image list handle.
        /// </summary>
        public nint ListHandle
        {
            get
            {
                return listHandle;
            }
            protected set
            {
                listHandle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///     Gets the virtual file subtype.
        /// </summary>
        public CSIDL VirtualType { get; protected set; }

        /// <summary>
        ///     Gets the Shell attibutes describing the file item.
        /// </summary>
        public SFGAO Attributes { get; protected set; }

        /// <summary>
        ///     Determines if the item is hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return (Attributes & SFGAO.SFGAO_HIDDEN) == SFGAO.SFGAO_HIDDEN;
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        ///     Obtains the shell icon pointer based on the specified parameters.
        /// </summary>
        /// <param name="fileName">File name to query during the shell call.</param>
        /// <param name="index">Icon index to obtain.</param>
        /// <param name="size">Size of icon to retrieve.</param>
        /// <returns></returns>
        private nint GetIconPointer(string fileName, int index, SHIL size)
        {
            // This is an architectural limitation since the SHGetFileInfo only returns the Image list handle as
            // an out parameter - MUST clean this system-shared handle as soon as possible using Win32!
            listHandle = ListHandle;
            // Zero when SHGetFileInfo failed or no PIDL was found, and then no icon is produced.
            if (listHandle != IntPtr.Zero)
            {
                var imageListGuid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                // Fetches the image list for the requested size into listHandle, so the icon index
                // from SHGetFileInfo picks the same icon at each size.
                var imageListHandlePtr = Shell32.SHGetImageList(size, imageListGuid, ref listHandle);
                // The third argument, zero, asks for the icon with no overlay drawing flags.
                var pointer = ComCtl32.ImageList_GetIcon(listHandle, index, 0);
                // Clean up system resources!
                ComCtl32.ImageList_Destroy(imageListHandlePtr);
                return pointer;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        ///     Obtains an icon pointer for a given system shell image list.
        /// </summary>
        /// <param name="pidl"></param>
        /// <param name="index"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private nint GetIconPointer(nint pidl, int index, SHIL size)
        {
            // This is an architectural limitation since the SHGetFileInfo only returns the Image list handle as
            // an out parameter - MUST clean this system-shared handle as soon as possible using Win32!
            listHandle = ListHandle;
            if (listHandle != IntPtr.Zero)
            {
                // Same image list interface GUID as the path overload, since both overloads take
                // the same steps.
                var imageListGuid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                var imageListHandlePtr = Shell32.SHGetImageList(size, imageListGuid, ref listHandle);
                var pointer = ComCtl32.ImageList_GetIcon(listHandle, index, 0);
                // Clean up system resources!
                ComCtl32.ImageList_Destroy(imageListHandlePtr);
                return pointer;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        ///     Returns an image source based on the specified file name and parameters.
        /// </summary>
        /// <param name="fileName">File name to query the shell.</param>
        /// <param name="index">Icon index to obtain.</param>
        /// <param name="size">Sized of the icon to obtain.</param>
        /// <returns></returns>
        private ImageSource GetIconSource(string fileName, int index, SHIL size)
        {
            var pointer = GetIconPointer(fileName, index, size);
            if (pointer != IntPtr.Zero)
            {
                // The bitmap is built before DestroyIcon, because the HICON must still be valid
                // while it is converted.
                var source = Imaging.CreateBitmapSourceFromHIcon(pointer, Int32Rect.Empty, null);
                // Clean up pointer handles!
                User32.DestroyIcon(pointer);
                return source;
            }
            return null;
        }

        /// <summary>
        ///     Returns an image source based on the specified PIDL and parameters.
        /// </summary>
        /// <param name="pidl">PIDL to query the shell.</param>
        /// <param name="index">Icon index to obtain.</param>
        /// <param name="size">Sized of the icon to obtain.</param>
        /// <returns></returns>
        private ImageSource GetIconSource(nint pidl, int index, SHIL size)
        {
            var pointer = GetIconPointer(pidl, index, size);
            if (pointer != IntPtr.Zero)
            {
                var source = Imaging.CreateBitmapSourceFromHIcon(pointer, Int32Rect.Empty, null);
                // Clean up pointer handles!
                User32.DestroyIcon(pointer);
                return source;
            }
            return null;
        }

        #endregion
        #region Internal methods

        /// <summary>
        ///     Internal method that calls upon GetIconPointer with the appropriate icon index and size.
        /// </summary>
        /// <param name="index">Icon index to obtain.</param>
        /// <param name="size">Size of the icon to obtain.</param>
        /// <returns></returns>
        private ImageSource GetIconInternal(int index, SHIL size)
        {
            // The PIDL path is preferred, and the file name path is used only when no PIDL was
            // obtained. Both paths end up with null when ListHandle is zero.
            if (Pidl != IntPtr.Zero)
            {
                return GetIconSource(Pidl, index, size);
            }
            return GetIconSource(FileName, index, size);
        }

        #endregion
        #region Public methods

        /// <summary>
        ///     Refreshes the shell file info object by obtaining its PIDL and processing information based
        ///     on the supplied file name.
        /// </summary>
        /// <param name="fileName"></param>
        public void Refresh(string fileName)
        {
            // Store the file's fully-qualified path automatically rather than doing it by hand.
            fullPath = fileName;
            // Attempt to obtain the item's PIDL
            IntPtr pIdl;
            uint attributes;
            // Only an HRESULT of zero counts as success; any other result leaves the remaining
            // properties at their earlier values with no exception and no Update event.
            var hResult = Shell32.SHParseDisplayName(fileName, IntPtr.Zero, out pIdl, 0, out attributes);
            if (hResult == 0)
            {
                // If PIDL is obtained, proceed to refresh
                Refresh(pIdl);
            }
        }

        /// <summary>
        ///     Refreshes the shell file info object by obtaining additional information.
        /// </summary>
        /// <param name="pidl"></param>
        public void Refresh(nint pidl)
        {
            // Refresh(false) passes the stored Pidl, so calling it on an item whose path never
            // parsed throws here.
            if (pidl == IntPtr.Zero)
            {
                throw new Exception("Invalid PIDL specified.");
            }
            // The shell-allocated PIDL that a new one replaces is freed.
            if (Pidl != IntPtr.Zero && Pidl != pidl)
            {
                Marshal.FreeCoTaskMem(Pidl);
            }
            Pidl = pidl;
            var info = new SHFILEINFO();
            var infoFlags = SHGFI_SYSICONINDEX | SHGFI_DISPLAYNAME | SHGFI_TYPENAME | SHGFI_PIDL | SHGFI_ATTRIBUTES;
            // SHGFI_PIDL makes the first argument a PIDL rather than a path string. With
            // SHGFI_SYSICONINDEX the return value is the system image list handle, and zero means
            // the call failed.
            nint h_ImageList = Shell32.SHGetFileInfo(pidl, 0, ref info, (uint)Marshal.SizeOf(info), infoFlags);
            // Populate local memebers with refremce data returned from SHGetFileInfo
            if (h_ImageList != IntPtr.Zero) { IconIndex = info.iIcon; ListHandle = h_ImageList; }
            // These are read even when the call returned zero, in which case they keep whatever
            // the default SHFILEINFO holds.
            DisplayName = info.szDisplayName;
            TypeName = info.szTypeName;
            Attributes = (SFGAO)info.dwAttributes;
            // The 256-character buffer bounds the path that can be returned. Virtual items with no
            // file system path make the call return false, and FullPath keeps its earlier value.
            var sb = new StringBuilder(256);
            if (Shell32.SHGetPathFromIDList(pidl, sb))
            {
                FullPath = sb.ToString();
            }
            // Update fires only after every property has been set, so handlers see a complete
            // item.
            RaiseUpdateEvent();
        }

        /// <summary>
        ///     Refreshes the shell file info object using its stored PIDL value or its filename.
        /// </summary>
        /// <param name="byFileName"></param>
        public void Refresh(bool byFileName = false)
        {
            // If instance is by PIDL, refresh by PIDL - bet on it!
            if (!byFileName)
            {
                Refresh(Pidl);
                return;
            }
            Refresh(FullPath);
        }

        /// <summary>
        ///     Obtains an icon based on the shell file info's icon index.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public ImageSource GetIcon(SHIL size = SHIL.SHIL_LARGE)
        {
            return GetIconInternal(IconIndex, size);
        }

        #endregion
    }
}
