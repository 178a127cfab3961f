using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    /// <summary>Flags used with the IQueryAssociations::Init method.</summary>
    [Flags]
    public enum ASSOCF
    {
        /// <summary>
        /// ASSOCF_OPEN_BYEXENAME shares the value 0x2 with ASSOCF_INIT_BYEXENAME, so both names are
        /// the same bit.
        /// </summary>
        ASSOCF_NONE = 0x00000000,                                     // for IE4 equivalence only
        ASSOCF_INIT_NOREMAPCLSID = 0x00000001, // do not remap clsids to progids
        ASSOCF_INIT_BYEXENAME = 0x00000002,     // executable is being passed in
        ASSOCF_OPEN_BYEXENAME = 0x00000002,  // executable is being passed in
        ASSOCF_INIT_DEFAULTTOSTAR = 0x00000004,     // treat "*" as the BaseClass
        ASSOCF_INIT_DEFAULTTOFOLDER = 0x00000008,     // treat "Folder" as the BaseClass

        ASSOCF_NOUSERSETTINGS = 0x00000010,     // don't use HKCU
        ASSOCF_NOTRUNCATE = 0x00000020,     // don't truncate the return string
        ASSOCF_VERIFY = 0x00000040,     // verify data is accurate (DISK HITS)

        /// <summary>
        /// The remaining values each occupy a distinct single bit, from 0x80 up to 0x2000, so any
        /// of them combine with OR.
        /// </summary>
        ASSOCF_REMAPRUNDLL = 0x00000080,     // if returning a Command line, get the Default Icon parameters from the Command line, not the DLL
        ASSOCF_NOFIXUPS = 0x00000100,     // Don't fixup errors
        ASSOCF_IGNOREBASECLASS = 0x00000200,     // Don't recurse into the baseclass
        ASSOCF_INIT_IGNOREUNKNOWN = 0x00000400,     // Don't use the "Unknown" + "UnknownContentType" class

        /// <summary>
        /// Both this value and the two after it describe how ClassStr is read; they are still
        /// separate bits and can be set together with the others.
        /// </summary>
        ASSOCF_INIT_FIXED_PROGID = 0x00000800,    // The ClassStr parameter should be used as the default ProgID. Existing settings overrides this.

        ASSOCF_IS_PROTOCOL = 0x00001000,     // The ClassStr parameter indicates a URL protocol scheme e.g. "http".

        ASSOCF_INIT_FOR_FILE = 0x00002000     // The ClassStr parameter indicates a file extension (e.g. ".txt"), or file path name.)
    }
}
