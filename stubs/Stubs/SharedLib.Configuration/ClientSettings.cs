// Stand-in for the shared library's client settings (SharedLib.Configuration, outside library, not
// available): the host's settings as the server sends them and the client caches them, and the machine-wide
// values kept in the registry (data path, preferred server, filter switches), read and written with
// Microsoft.Win32.Registry; off Windows the registry is not there and the helpers report that.
using System.Text.Json.Serialization;
using CoreLib;
using CyClone.Core;
using Gizmo.Web.Api.Models;
using Microsoft.Win32;

namespace SharedLib.Configuration
{
    public class ClientSettings : SharedSettings
    {
        private const string REGISTRY_KEY = @"SOFTWARE\Client";
        private const string SETTINGS_FILE_NAME = "Settings.gcf";

        public ClientSettings()
        {
            SetDefaults(false);
        }

        public string DataPath { get => GetValue<string>(); set => SetValue(value); }

        [JsonIgnore]
        public string CachePath => Path.Combine(DataPath ?? DefaultDataPath, "Cache");

        public string PluginsPath { get => GetValue<string>(); set => SetValue(value); }

        public string SkinName { get => GetValue<string>(); set => SetValue(value); }

        public string Language { get => GetValue<string>(); set => SetValue(value); }

        public int Number { get => GetValue<int>(); set => SetValue(value); }

        public string Name { get => GetValue<string>(); set => SetValue(value); }

        public int HostId { get => GetValue<int>(); set => SetValue(value); }

        public Guid HostGuid { get => GetValue<Guid>(); set => SetValue(value); }

        public int? HostGroupId { get => GetValue<int?>(); set => SetValue(value); }

        public string HostGroupName { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// The client's own connection settings (from the registry or the server's announcement): not a setting
        /// value, so settings taken in from the server or the cache leave it as it is.
        /// </summary>
        [JsonIgnore]
        public ConnectionSettings Connection { get; set; } = new ConnectionSettings();

        public DateTime? UnlockTime { get => GetValue<DateTime?>(); set => SetValue(value); }

        public bool UnlockLogOffOnStart { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// Minutes without a user after which the host is turned off.
        /// </summary>
        public int TurnOffTimeOut { get => GetValue<int>(); set => SetValue(value); }

        /// <summary>
        /// Seconds a disconnected user's session is kept.
        /// </summary>
        public int? PendingSessionTimeout { get => GetValue<int?>(); set => SetValue(value); }

        public List<TimeNotification> TimeNotifications { get => GetValue<List<TimeNotification>>(); set => SetValue(value); }

        public string TimeNotificationMessage { get => GetValue<string>(); set => SetValue(value); }

        public List<SharedLib.Tasks.Task> Tasks { get => GetValue<List<SharedLib.Tasks.Task>>(); set => SetValue(value); }

        public Gizmo.RegistrationVerificationMethod RegistrationVerificationMethod { get => GetValue<Gizmo.RegistrationVerificationMethod>(); set => SetValue(value); }

        public UserRecoveryMethod PasswordRecoveryMethod { get => GetValue<UserRecoveryMethod>(); set => SetValue(value); }

        public bool IsClientRegistrationEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public bool IsAgeRatingsEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public bool IsConcurrentExecutionLimitEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public bool IsPersonalStorageEnabled { get => GetValue<bool>(); set => SetValue(value); }

        public long PersonalStorageSize { get => GetValue<long>(); set => SetValue(value); }

        public string PersonalStorageDriveLetter { get => GetValue<string>(); set => SetValue(value); }

        public KnownFolderTypes RedirectedFolders { get => GetValue<KnownFolderTypes>(); set => SetValue(value); }

        public bool EnableLoginBlock { get => GetValue<bool>(); set => SetValue(value); }

        public int LoginBlockTime { get => GetValue<int>(); set => SetValue(value); }

        public bool EnableLoginUnblock { get => GetValue<bool>(); set => SetValue(value); }

        public int LoginUnblockTime { get => GetValue<int>(); set => SetValue(value); }

        private static string DefaultDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Client");

        /// <summary>
        /// Gives a value to every setting the client reads without a check; with <paramref name="overwrite"/>
        /// off, settings that have a value keep it.
        /// </summary>
        public void SetDefaults(bool overwrite)
        {
            void Default(string name, object value)
            {
                if (overwrite || !IsSet(name))
                    Set(name, value, false);
            }
            Default(nameof(DataPath), GetRegistryDataPath() ?? DefaultDataPath);
            Default(nameof(PluginsPath), Path.Combine(AppContext.BaseDirectory, "Plugins"));
            Default(nameof(TimeNotifications), new List<TimeNotification>());
            Default(nameof(Tasks), new List<SharedLib.Tasks.Task>());
            Default(nameof(Plugins), new List<string>());
        }

        #region Registry and cache

        public static string GetRegistryDataPath()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY);
                return key?.GetValue("DataPath") as string;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The settings file the client caches in its data folder.
        /// </summary>
        public static bool TryGetCacheSettingsFileName(out string fileName)
        {
            fileName = Path.Combine(GetRegistryDataPath() ?? DefaultDataPath, "Cache", SETTINGS_FILE_NAME);
            return true;
        }

        /// <summary>
        /// The preferred server, from the local machine's key or, with <paramref name="machineWide"/> off, the
        /// user's.
        /// </summary>
        public static bool TryGetRegistryConnectionSettings(out string hostname, out string port, out int connectionType, bool machineWide)
        {
            hostname = null;
            port = null;
            connectionType = 0;
            try
            {
                using var key = (machineWide ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(REGISTRY_KEY);
                if (key is null)
                    return false;
                hostname = key.GetValue("Hostname") as string;
                port = key.GetValue("Port")?.ToString();
                connectionType = key.GetValue("ConnectionType") is int type ? type : 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TrySetRegistryConnectionSettings(string hostname, int port)
        {
            try
            {
                using var key = Registry.LocalMachine.CreateSubKey(REGISTRY_KEY);
                key.SetValue("Hostname", hostname);
                key.SetValue("Port", port.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the registry filter is switched off.
        /// </summary>
        public static bool TryGetRegistryFilterSettings(out bool disabled) => TryGetSwitch("DisableRegistryFilter", out disabled);

        /// <summary>
        /// Whether the file filter is switched off.
        /// </summary>
        public static bool TryGetFileFilterSettings(out bool disabled) => TryGetSwitch("DisableFileFilter", out disabled);

        public static bool TryDeleteRegistrySettings()
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(REGISTRY_KEY, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool TryGetSwitch(string name, out bool value)
        {
            value = false;
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY);
                if (key?.GetValue(name) is not int number)
                    return false;
                value = number != 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// A warning given to the user when this many minutes of time are left.
    /// </summary>
    public class TimeNotification
    {
        public int TimeLeftWarning { get; set; }

        public TimeLeftWarningType TimeLeftWarningType { get; set; }
    }
}
