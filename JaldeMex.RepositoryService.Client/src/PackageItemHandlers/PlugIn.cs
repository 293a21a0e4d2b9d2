using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    /// <summary>
    ///     An application domain based in a folder of the automation platform, unloaded on dispose, so that the
    ///     plug-in assemblies read there are not kept loaded by the installer.
    /// </summary>
    internal sealed class AppDomainContext : IDisposable
    {
        private readonly AppDomain appDomain;

        public AppDomainContext(string basePath)
        {
            BasePath = basePath;
            // ApplicationBase makes the new domain resolve assemblies from basePath.
            appDomain = AppDomain.CreateDomain("PlugIns " + basePath, null, new AppDomainSetup { ApplicationBase = basePath });
        }

        public string BasePath { get; private set; }

        public T CreateInstanceProxy<T>(object[] args) where T : MarshalByRefObject
        {
            // The type is loaded from its own assembly's location into the new domain, and args go
            // to its constructor. The caller receives a proxy, which becomes unusable after
            // Dispose.
            return (T)appDomain.CreateInstanceFromAndUnwrap(typeof(T).Assembly.Location, typeof(T).FullName, false, BindingFlags.Default, null, args, null, null);
        }

        public void Dispose()
        {
            // Unloading the domain releases every assembly that was loaded into it.
            AppDomain.Unload(appDomain);
        }
    }

    /// <summary>
    ///     The plug-ins of the automation platform whose "Common" folder is given: the assemblies in the "PlugIns" folder
    ///     beside it, known by their Guid attribute, and the plug-in cache the platform rebuilds when it is gone.
    /// </summary>
    internal sealed class PlugIn : MarshalByRefObject
    {
        private readonly string plugInsPath;
        private readonly string plugInCachePath;

        public PlugIn(string basePath)
        {
            // basePath is the Common folder. The trailing separator is trimmed so that
            // GetDirectoryName returns its parent. For example, "C:\AP\Common\" gives
            // "C:\AP\PlugIns".
            plugInsPath = Path.Combine(Path.GetDirectoryName(basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), "PlugIns");
            plugInCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AP", "PlugInCaches");
        }

        public void ResetPlugInCache()
        {
            if (Directory.Exists(plugInCachePath))
            {
                // This is a recursive delete, and any failure propagates to the caller.
                Directory.Delete(plugInCachePath, true);
            }
        }

        public Dictionary<Guid, Version[]> GetAllPlugInVersions()
        {
            var plugIns = new List<KeyValuePair<Guid, Version>>();
            if (Directory.Exists(plugInsPath))
            {
                foreach (var file in Directory.EnumerateFiles(plugInsPath, "*.dll", SearchOption.AllDirectories))
                {
                    try
                    {
                        // A reflection-only load runs no code from the plug-in. Because of that,
                        // the attributes are read as data and matched by full type name.
                        var assembly = Assembly.ReflectionOnlyLoadFrom(file);
                        var guid = assembly.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.FullName == typeof(GuidAttribute).FullName);
                        if (guid != null)
                        {
                            plugIns.Add(new KeyValuePair<Guid, Version>(new Guid((string)guid.ConstructorArguments[0].Value), assembly.GetName().Version));
                        }
                    }
                    catch (BadImageFormatException)
                    {
                        // not an assembly
                    }
                    catch (IOException)
                    {
                        // already loaded from another location, or a referenced assembly is not found
                    }
                    catch (TypeLoadException)
                    {
                        // an attribute type cannot be resolved
                    }
                }
            }
            // Each Guid gets one entry. Several files carrying the same Guid add several versions,
            // in enumeration order.
            return plugIns.GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Select(p => p.Value).ToArray());
        }
    }
}
