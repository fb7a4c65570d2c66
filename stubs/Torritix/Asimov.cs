// Stand-in for the maker's Torritix.Asimov assembly (logger, settings, configuration,
// JSON and the URI request handler): only the members that ObveLia calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Microsoft.Win32;
using Torritix.Asimov.Configuration.Provider;

namespace Torritix.Asimov.Logger
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message, Exception exception = null);
    }

    public static class LogManager
    {
        /// <summary>
        /// A logger named after the type, writing through System.Diagnostics.Trace
        /// </summary>
        public static ILog GetLogger(Type type) => new TraceLog(type.FullName);

        private sealed class TraceLog : ILog
        {
            private readonly string _name;
            public TraceLog(string name) => _name = name;
            public void Info(string message) => Trace.TraceInformation($"{_name}: {message}");
            public void Error(string message, Exception exception = null) => Trace.TraceError($"{_name}: {message} {exception}");
        }
    }
}

namespace Torritix.Asimov.UserSettings.Configuration
{
    /// <summary>
    /// The client's user settings, one nested class a section
    /// </summary>
    public static class Settings
    {
        public static class General
        {
            public static bool UserConsent { get; set; }
            /// <summary>
            /// Settings locked by the administrator
            /// </summary>
            public static bool LockSettings { get; set; }
        }

        public static class Schedule
        {
            public static bool DisableNotification { get; set; }
            /// <summary>
            /// Hours a restart is deferred by
            /// </summary>
            public static int DeferRestartInterval { get; set; }
            /// <summary>
            /// Restart deferrals allowed
            /// </summary>
            public static int DeferRestartCount { get; set; }
            /// <summary>
            /// JSON {"heading":…,"body":…}, empty when none
            /// </summary>
            public static string CustomNotification { get; set; } = string.Empty;
        }
    }
}

namespace Torritix.Asimov.ServiceShell.Configuration
{
    /// <summary>
    /// The update service's state
    /// </summary>
    public static class ServiceCfg
    {
        public static class UpdateScheduler
        {
            public static int MaximumDeferralInstallTime { get; set; }
            public static int DeferralInstallInterval { get; set; }
            /// <summary>
            /// JSON list of DateTime, empty when none
            /// </summary>
            public static string DeferralNotificationsTimestamp { get; set; } = string.Empty;
            /// <summary>
            /// JSON list of DateTime of the restart deferrals taken, empty when none
            /// </summary>
            public static string DeferralRestartTimestamp { get; set; } = string.Empty;
            /// <summary>
            /// Updates found
            /// </summary>
            public static int UpdateCount { get; set; }
        }
    }
}

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// Loads and saves the static properties of a configuration class: section = nested class, value = property
    /// </summary>
    public static class ConfigManager
    {
        private static readonly Dictionary<Type, FirstReadLastWriteSelector> _selectors = new Dictionary<Type, FirstReadLastWriteSelector>();

        public static void Configure(Type config, FirstReadLastWriteSelector selector)
        {
            _selectors[config] = selector;
            foreach (var (section, property) in Properties(config))
            {
                var value = selector.Read(section, property.Name);
                if (value != null)
                {
                    property.SetValue(null, Convert.ChangeType(value, property.PropertyType));
                }
            }
        }

        public static void Save(Type config)
        {
            if (_selectors.TryGetValue(config, out var selector))
            {
                foreach (var (section, property) in Properties(config))
                {
                    selector.Write(section, property.Name, property.GetValue(null));
                }
            }
        }

        private static IEnumerable<(string, PropertyInfo)> Properties(Type config) =>
            config.GetNestedTypes().SelectMany(s => s.GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (s.Name, p)));
    }
}

namespace Torritix.Asimov.Configuration.Storage
{
    public abstract class ConfigStorage
    {
        /// <summary>
        /// The value, null when the storage doesn't have it
        /// </summary>
        public abstract object Read(string section, string name);
        public abstract void Write(string section, string name, object value);
    }

    /// <summary>
    /// A registry key such as HKLM\SOFTWARE\..., one subkey a section
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class RegistryStorage : ConfigStorage
    {
        private readonly RegistryKey _hive;
        private readonly string _path;

        public RegistryStorage(string key)
        {
            var parts = key.Split('\\', 2);
            _hive = parts[0] == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
            _path = parts[1];
        }

        public override object Read(string section, string name)
        {
            using var key = _hive.OpenSubKey($"{_path}\\{section}");
            return key?.GetValue(name);
        }

        public override void Write(string section, string name, object value)
        {
            using var key = _hive.CreateSubKey($"{_path}\\{section}");
            key.SetValue(name, value is bool flag ? (flag ? 1 : 0) : value);
        }
    }
}

namespace Torritix.Asimov.Configuration.Provider
{
    /// <summary>
    /// Reads from the first storage that has the value, writes to the last
    /// </summary>
    public class FirstReadLastWriteSelector
    {
        private readonly Storage.ConfigStorage[] _storages;

        public FirstReadLastWriteSelector(Storage.ConfigStorage[] storages) => _storages = storages;

        public object Read(string section, string name) =>
            _storages.Select(s => s.Read(section, name)).FirstOrDefault(v => v != null);

        public void Write(string section, string name, object value) => _storages.Last().Write(section, name, value);
    }
}

namespace Torritix.Asimov.FrameworkCore.Serialization
{
    public static class Json
    {
        public static T Deserialize<T>(string json) =>
            JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}

namespace Torritix.Asimov.FrameworkCore.RequestHandler
{
    public interface IUriPathHandlerFactory
    {
        IUriPathHandler GetUriPathHandler(string schema);
    }

    public interface IUriPathHandler
    {
        /// <summary>
        /// Calls the method whose template matches the path and returns its result
        /// </summary>
        object Invoke(string path);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UriPathInvokeAttribute : Attribute
    {
        public UriPathInvokeAttribute(string template) => Template = template;
        public string Template { get; }
    }

    /// <summary>
    /// Matches a path segment by segment against the templates of T's methods:
    /// literal segments case-insensitive, {name} binds the parameter of that name
    /// </summary>
    public class UriPathHandler<T> : IUriPathHandler where T : new()
    {
        public object Invoke(string path)
        {
            var segments = path.Trim('/').Split('/');
            foreach (var method in typeof(T).GetMethods())
            {
                var template = method.GetCustomAttribute<UriPathInvokeAttribute>()?.Template.Trim('/').Split('/');
                var values = new Dictionary<string, string>();
                if (template?.Length == segments.Length && template.Zip(segments).All(s => s.First.StartsWith('{')
                    ? values.TryAdd(s.First.Trim('{', '}'), Uri.UnescapeDataString(s.Second))
                    : string.Equals(s.First, s.Second, StringComparison.OrdinalIgnoreCase)))
                {
                    return method.Invoke(new T(), method.GetParameters().Select(p => (object)values[p.Name]).ToArray());
                }
            }
            throw new ArgumentException($"'{path}' matches no method of '{typeof(T).FullName}'");
        }
    }
}
