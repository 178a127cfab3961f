// Stand-in for the callback filter components Cbprocess, Cbregistry and Cbfilter (third-party drivers, not
// available): no filter driver is installed here, so the driver status is 0 (not installed), starting a filter
// fails and no event is ever raised.
// The components keep what is set on their properties (the runtime licence key among them); no key is
// checked or accepted.
namespace callback.CBFSFilter;

[Flags]
public enum CbfilterFilteringOptions
{
    foSilent = 1
}

[Flags]
public enum CbregistryFilteringOptions
{
    foMonitorOnly = 1
}

public class CbprocessProcessCreationEventArgs : EventArgs
{
    public int ProcessId { get; init; }
    public int ParentProcessId { get; init; }
    public string ImageFileName { get; init; }
    public string CommandLine { get; init; }
}

public class CbprocessProcessTerminationEventArgs : EventArgs
{
    public int ProcessId { get; init; }
    public string ImageFileName { get; init; }
}

public class CbregistryBeforeOpenKeyEventArgs : EventArgs
{
    public int ResultCode { get; set; }
}

public class Cbprocess
{
    public event EventHandler<CbprocessProcessCreationEventArgs> OnProcessCreation;
    public event EventHandler<CbprocessProcessTerminationEventArgs> OnProcessTermination;

    public string RuntimeLicense { get; set; }

    public void Initialize(string productGuid)
    {
    }

    public int GetDriverStatus(string productGuid) => FilterDriver.NOT_INSTALLED;

    public string Config(string configurationString) => string.Empty;

    public void StartFilter(int timeout) => throw FilterDriver.NotInstalled();

    public void StopFilter()
    {
        // Nothing was started.
    }

    public void AddFilteredProcessById(int processId, bool includeChildren)
    {
    }
}

public class Cbregistry
{
    public event EventHandler<CbregistryBeforeOpenKeyEventArgs> OnBeforeOpenKey;

    public string RuntimeLicense { get; set; }

    public CbregistryFilteringOptions FilteringOptions { get; set; }

    public void Initialize(string productGuid)
    {
    }

    public int GetDriverStatus(string productGuid) => FilterDriver.NOT_INSTALLED;

    public void StartFilter(int timeout) => throw FilterDriver.NotInstalled();

    public void StopFilter()
    {
        // Nothing was started.
    }

    public void AddFilterRule(string keyMask, int accessFlags, long controlFlags)
    {
    }
}

public class Cbfilter
{
    public string RuntimeLicense { get; set; }

    public CbfilterFilteringOptions FilteringOptions { get; set; }

    public bool SilentStarting { get; set; }

    public bool UseReparseProcessing { get; set; }

    public bool StartMonitoring { get; set; }

    public void Initialize(string productGuid)
    {
    }

    public int GetDriverStatus(string productGuid) => FilterDriver.NOT_INSTALLED;

    public void StartFilter(int timeout) => throw FilterDriver.NotInstalled();

    public void StopFilter(bool detachAll)
    {
        // Nothing was started.
    }
}

internal static class FilterDriver
{
    public const int NOT_INSTALLED = 0;

    public static InvalidOperationException NotInstalled() => new("The filter driver is not installed.");
}
