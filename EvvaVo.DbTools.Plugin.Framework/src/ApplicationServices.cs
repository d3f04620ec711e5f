using System;
using System.Collections.Generic;
using System.Reflection;


namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// Locates host services by scanning the entry assembly's exported types, and caches one
    /// instance per requested type for the life of the process.
    /// </summary>
    public class ApplicationServices
    {
        static Assembly _asm; 
        static Dictionary<Type, object> _foundServices;

        static ApplicationServices()
        {
            _foundServices = new Dictionary<Type, object>();
            _asm = Assembly.GetEntryAssembly();
        }
       

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object GetService(Type type)
        {
            // A cached service is returned without another scan, so every caller shares the same
            // instance.
            if (_foundServices.ContainsKey(type))
            {
                return _foundServices[type];
            }
            Type[] types = _asm.GetExportedTypes();
            foreach (Type t in types)
            {
                Type[] interfaces = t.GetInterfaces();
                foreach (Type i in interfaces)
                {
                    // Matches on the full interface name; abstract types and interfaces are skipped
                    // because they cannot be created.
                    if (i.FullName == type.FullName && !t.IsAbstract)
                    {
                        object objInstance = Activator.CreateInstance(t);
                        // The first exported type with the interface serves it.
                        _foundServices.Add(type, objInstance);
                        return objInstance;
                    }
                }
            }
            if (_foundServices.ContainsKey(type))
            {
                return _foundServices[type];
            }
            // Null when no exported type implements the interface; callers must check for it.
            return null;
        }
    }
}
