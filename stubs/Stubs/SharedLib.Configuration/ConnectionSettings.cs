// Stand-in for the shared library's connection settings and group configuration (SharedLib.Configuration,
// outside library, not available): the server the client connects to, as found in the registry or announced
// by the server, and the settings of the host's group.
using System.Net;
using System.Text.Json.Serialization;

namespace SharedLib.Configuration
{
    /// <summary>
    /// The kinds of connection to the server, as stored in <see cref="ConnectionSettings.Type"/>.
    /// </summary>
    public static class ConnectionType
    {
        public const int Tcp = 0;
        public const int Web = 1;
        public const int WebSecure = 2;
    }

    public class ConnectionSettings
    {
        public string Hostname { get; set; }

        public string IpAddress { get; set; }

        public int ServerPort { get; set; }

        public int Type { get; set; }

        public bool IsInitialized { get; set; }

        [JsonIgnore]
        public IPEndPoint Endpoint => IPAddress.TryParse(IpAddress, out var address) && ServerPort > 0 && ServerPort < 65536 ? new IPEndPoint(address, ServerPort) : null;

        [JsonIgnore]
        public bool IsValid => Endpoint is not null;

        public override string ToString() => $"{Hostname} {IpAddress}:{ServerPort}";
    }

    public class GroupConfiguration
    {
        public int AppProfile { get; set; }

        public int SecurityProfile { get; set; }

        public bool LogOutOnStart { get; set; }

        public bool PersonalStorageDisabled { get; set; }
    }
}
