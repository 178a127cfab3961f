// Stand-in for the shared library's plugin manager (SharedLib.Plugins, outside library, not available):
// composes the client with the plugins found in its plugins folder and the assemblies added to it, over MEF
// (System.ComponentModel.Composition).
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace SharedLib.Plugins
{
    /// <summary>
    /// A hook plugin the client imports from its plugins.
    /// </summary>
    public interface IClientHookPlugin
    {
    }

    public class PluginManager
    {
        private readonly AggregateCatalog _catalog = new();
        private readonly CompositionContainer _container;

        public PluginManager()
        {
            _container = new CompositionContainer(_catalog);
        }

        public ModuleScopes Scope { get; set; }

        public List<string> Configurations { get; set; }

        public string PluginsPath { get; set; }

        public void AddAssembly(Assembly assembly)
        {
            _catalog.Catalogs.Add(new AssemblyCatalog(assembly));
        }

        /// <summary>
        /// Adds every library in the plugins folder, then satisfies the imports of <paramref name="part"/>. A
        /// library that fails to load is left out and its error returned in <paramref name="errors"/>.
        /// </summary>
        public void Compose(object part, out IList<Exception> errors)
        {
            errors = new List<Exception>();
            if (!string.IsNullOrWhiteSpace(PluginsPath) && Directory.Exists(PluginsPath))
            {
                foreach (var file in Directory.EnumerateFiles(PluginsPath, "*.dll"))
                {
                    try
                    {
                        var catalog = new AssemblyCatalog(file);
                        _ = catalog.Parts.ToList();
                        _catalog.Catalogs.Add(catalog);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex);
                    }
                }
            }
            _container.ComposeParts(part);
        }

        public T GetExportedValue<T>() => _container.GetExportedValue<T>();

        public IEnumerable<T> GetExportedValues<T>() => _container.GetExportedValues<T>();

        public IEnumerable<Lazy<T, TMetadataView>> GetExports<T, TMetadataView>() => _container.GetExports<T, TMetadataView>();
    }
}
