// Stand-in for the shared library's settings base (SharedLib.Configuration, outside library, not
// available): named setting values with change notification, copied from other settings, saved to and
// loaded from a JSON file.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SharedLib.Configuration
{
    public class SharedSettings : PropertyChangedBase
    {
        private readonly Dictionary<string, object> _values = new();

        /// <summary>
        /// The plugin libraries the settings configure.
        /// </summary>
        public List<string> Plugins { get => GetValue<List<string>>(); set => SetValue(value); }

        [JsonIgnore]
        public string FilePath { get; set; }

        [JsonIgnore]
        public bool IsInitialized { get; protected set; }

        public T Get<T>(string name)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(name, out var value) || value is null)
                    return default;
                return value is T typed ? typed : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        /// <summary>
        /// Sets the named value; a value for a setting property is converted to the property's type (a
        /// string through the type's converter).
        /// </summary>
        public void Set(string name, object value, bool save)
        {
            var type = GetType().GetProperty(name)?.PropertyType;
            if (type is not null && value is not null && !type.IsInstanceOfType(value))
                value = value is string text ? TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text) : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
            lock (_values)
            {
                if (_values.TryGetValue(name, out var old) && Equals(old, value))
                    return;
                _values[name] = value;
            }
            RaisePropertyChanged(name);
            if (save)
                SaveSettings();
        }

        /// <summary>
        /// Takes every value set in <paramref name="settings"/>; with <paramref name="notify"/> off no change is
        /// raised.
        /// </summary>
        public void Initialize(SharedSettings settings, bool notify)
        {
            KeyValuePair<string, object>[] values;
            lock (settings._values)
                values = settings._values.ToArray();
            foreach (var pair in values)
            {
                if (notify)
                    Set(pair.Key, pair.Value, false);
                else
                    lock (_values)
                        _values[pair.Key] = pair.Value;
            }
            IsInitialized = true;
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, GetType()));
        }

        public static T FromFile<T>(string fileName) where T : SharedSettings
        {
            var settings = JsonSerializer.Deserialize<T>(File.ReadAllText(fileName));
            if (settings is not null)
            {
                settings.FilePath = fileName;
                settings.IsInitialized = true;
            }
            return settings;
        }

        protected T GetValue<T>([CallerMemberName] string name = null) => Get<T>(name);

        protected void SetValue(object value, [CallerMemberName] string name = null) => Set(name, value, false);

        protected bool IsSet(string name)
        {
            lock (_values)
                return _values.ContainsKey(name);
        }
    }
}
