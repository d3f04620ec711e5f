using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Creating a registrar loads the plugins at once; the loader is not exposed.
    /// </summary>
    public sealed class PluginRegistrar
    {
        PluginLoader _loader;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginRegistrar"/> class.
        /// </summary>
        public PluginRegistrar(string pluginPattern)
        {                       
            StubLoad(pluginPattern);
        }

        private void StubLoad(string assembliesPattern)
        {
            _loader = new PluginLoader(assembliesPattern);
        }
    }

    public sealed class PluginLoader
    {
        private bool _showDatabases = false;
        private string _currentPath = string.Empty;
        private string _searchPattern = "*.dll";
        private Dictionary<Guid, IPluginFactory> _plugins = new Dictionary<Guid, IPluginFactory>();
        private List<IPluginFactory> _factories = new List<IPluginFactory>();
        private List<IPlugin> _initializedPlugins = new List<IPlugin>();

        /// <summary>
        /// Scans the application base folder, not its subfolders, using the given file pattern.
        /// </summary>
        public PluginLoader(string assembliesPattern)
        {
            _currentPath = AppDomain.CurrentDomain.BaseDirectory;
            _searchPattern = assembliesPattern;
            string[] pluginNames = GetRequiredPluginsNames();

            for (int i = 0; i < pluginNames.Length; i++)
            {
                LoadPlugin(pluginNames[i], _plugins);
            }
        }

        /// <summary>
        /// Adds the plugin assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public void AddPluginAssembly(string assemblyName)
        {            
            // The name is combined with the base folder here and again in LoadPlugin; that is
            // harmless when the first path is already absolute.
            LoadPlugin(Path.Combine(_currentPath, assemblyName), _plugins);
        }

        private void LoadPlugin(string pluginName, Dictionary<Guid,IPluginFactory> plugins)
        {
            Type pluginType = null;
            Assembly pluginAssembly = null;
            Type[] types;
            try
            {
                // Any failure to load the assembly or list its types skips it silently, so
                // non-plugin DLLs matching the pattern are ignored.
                pluginAssembly = Assembly.LoadFrom(Path.Combine(_currentPath, pluginName));
                types = pluginAssembly.GetExportedTypes();
            }
            catch
            {
                return;
            }
            foreach (Type t in types)
            {
                Type[] interfaces = t.GetInterfaces();
                foreach (Type i in interfaces)
                {                    
                    // Matches by the simple interface name, and abstract types and types without a
                    // public parameterless constructor are skipped because they cannot be created.
                    if (i.Name.Equals("IPluginFactory") && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    {
                        pluginType = t;
                        IPluginFactory pluginInstance = Activator.CreateInstance(pluginType) as IPluginFactory;
                        // Of factories with the same PluginId, the first loaded is kept.
                        if (_plugins.ContainsKey(pluginInstance.PluginId))
                            continue;
                        _plugins.Add(pluginInstance.PluginId,pluginInstance);
                        _factories.Add(pluginInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the required plugins names.
        /// </summary>
        /// <returns></returns>
        public string[] GetRequiredPluginsNames()
        {
            // Returns full paths; Path.Combine in LoadPlugin keeps them unchanged because they are
            // rooted.
            string[] names = Directory.GetFiles(_currentPath, _searchPattern, SearchOption.TopDirectoryOnly);

            return names;
        }

        /// <summary>
        /// Gets the plugin factories.
        /// </summary>
        /// <value>The plugins.</value>
        public List<IPluginFactory> PluginFactories
        {
            get 
            {
                return _factories;
            }
        }

        public List<IPlugin> InitilaizedPlugins
        {
            get { return _initializedPlugins; }            
        }

        public bool ShowDatabases
        {
            get { return _showDatabases; }
            set { _showDatabases = value; }
        }
    }
}
