using System;
using System.Runtime.InteropServices;

namespace Client.Utilities;

/// <summary>
/// Windows Firewall through its COM API (HNetCfg.FwPolicy2, HNetCfg.FwMgr, HNetCfg.FWRule). The
/// constants are the API's NET_FW_* values.
/// </summary>
internal static class FireWall
{
    public const int NET_FW_PROFILE2_PRIVATE = 2;
    public const int NET_FW_PROFILE2_PUBLIC = 4;
    public const int NET_FW_IP_PROTOCOL_UDP = 17;
    public const int NET_FW_RULE_DIR_IN = 1;
    private const int NET_FW_PROFILE2_ALL = 0x7FFFFFFF;
    private const int NET_FW_ACTION_ALLOW = 1;
    private const int NET_FW_IP_VERSION_ANY = 2;

    /// <summary>
    /// The client program's own rule is named after its file.
    /// </summary>
    private static string CurrentRuleName => EntryPoint.PROCESS_FULL_FILE_NAME;

    private static dynamic Policy => Create("HNetCfg.FwPolicy2");

    public static bool IsProfileEnabled(int profile)
    {
        return Policy.FirewallEnabled[profile];
    }

    public static bool IsCurrentAdded()
    {
        try
        {
            Policy.Rules.Item(CurrentRuleName);
            return true;
        }
        catch (COMException)
        {
            // Item fails when no rule has the name.
            return false;
        }
    }

    /// <summary>
    /// Lets everything the client program listens on in.
    /// </summary>
    public static void AddCurrentToExceptions()
    {
        dynamic rule = Create("HNetCfg.FWRule");
        rule.Name = CurrentRuleName;
        rule.ApplicationName = EntryPoint.PROCESS_FULL_FILE_NAME;
        rule.Direction = NET_FW_RULE_DIR_IN;
        AddAllowRule(rule, true);
    }

    public static void RemoveCurrentFromExceptions()
    {
        Policy.Rules.Remove(CurrentRuleName);
    }

    /// <summary>
    /// Whether the current profile lets the port in, for any program.
    /// </summary>
    public static bool IsPortAllowed(int port, int protocol)
    {
        Create("HNetCfg.FwMgr").IsPortAllowed(null, NET_FW_IP_VERSION_ANY, port, null, protocol, out object allowed, out object restricted);
        return (bool)allowed;
    }

    /// <summary>
    /// Adds a rule letting the port through in the given direction, in every profile.
    /// </summary>
    public static void AddRule(int port, int protocol, int direction, string name, bool enabled)
    {
        dynamic rule = Create("HNetCfg.FWRule");
        rule.Name = name;
        // The protocol comes first: only a TCP or UDP rule takes a port.
        rule.Protocol = protocol;
        rule.LocalPorts = port.ToString();
        rule.Direction = direction;
        AddAllowRule(rule, enabled);
    }

    private static void AddAllowRule(dynamic rule, bool enabled)
    {
        rule.Action = NET_FW_ACTION_ALLOW;
        rule.Profiles = NET_FW_PROFILE2_ALL;
        rule.Enabled = enabled;
        Policy.Rules.Add(rule);
    }

    private static dynamic Create(string progId)
    {
        return Activator.CreateInstance(Type.GetTypeFromProgID(progId, true));
    }
}
