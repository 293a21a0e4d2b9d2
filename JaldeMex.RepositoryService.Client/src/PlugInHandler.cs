/*
 * Keeps one PlugInHandler per logicBuilderCommonPath in a static dictionary. Each instance reaches
 * a PlugIn object through an AppDomainContext built for its path and disposed after every call.
 * Per-handler version lists are cached until ClearPlugInVersionCache or the static
 * ClearPlugInVersionCaches drops them. Instance methods lock on the handler, so loading, reading
 * and clearing its cache run one at a time per path.
 */
using System;
using System.Collections.Generic;
using JaldeMex.RepositoryService.Client.PackageItemHandlers;

namespace JaldeMex.RepositoryService.Client
{
    public class PlugInHandler
    {
        private string logicBuilderCommonPath;

        /// <summary>
        /// To remove memory garbage we create one PlugInHandler only once per system path
        /// </summary>
        private static Dictionary<string, PlugInHandler> plugInHandlers = new Dictionary<string,PlugInHandler>();

        /// <summary>
        /// Repeated calls with the same path string, compared by the dictionary's default
        /// case-sensitive ordinal equality, return the same instance and so share its version
        /// cache.
        /// </summary>
        public static PlugInHandler GetPlugInHandler(string logicBuilderCommonPath)
        {
            PlugInHandler plugInHandler;
            if (!plugInHandlers.TryGetValue(logicBuilderCommonPath, out plugInHandler))
            {
                plugInHandler = new PlugInHandler(logicBuilderCommonPath);
                plugInHandlers.Add(logicBuilderCommonPath, plugInHandler);
            }
            return plugInHandler;
        }

        /// <summary>
        /// Drops the cache of every handler created so far, so the next version query on each
        /// reloads through a new AppDomainContext.
        /// </summary>
        public static void ClearPlugInVersionCaches()
        {
            foreach (KeyValuePair<String, PlugInHandler> plugInHandlerEntry in plugInHandlers)
            {
                plugInHandlerEntry.Value.ClearPlugInVersionCache();
            }
        }

        /// <summary>
        /// Constructor not available
        /// </summary>
        private PlugInHandler(string logicBuilderCommonPath)
        {
            this.logicBuilderCommonPath = logicBuilderCommonPath;
        }

        public void ResetPlugInCache()
        {
            lock (this)
            {
               using(AppDomainContext context = new AppDomainContext(logicBuilderCommonPath))
                {
                 // The proxy is constructed with the context's BasePath as its single constructor
                 // argument.
                 PlugIn plugIn = context.CreateInstanceProxy<PlugIn>(new object[] { context.BasePath });
                plugIn.ResetPlugInCache();
               }

            }
        }

        /// <summary>
        /// Null means "not loaded yet"; the first query after creation or a clear fills it.
        /// </summary>
        private Dictionary<Guid, Version[]> plugInVersionCache = null;

        public Dictionary<Guid, Version[]> GetAllPlugInVersions()
        {
            lock (this)
            {
                if (plugInVersionCache == null)
                {
                       // Later calls skip this block and return the same dictionary instance, so
                       // all callers share it.
                       using(AppDomainContext context = new AppDomainContext(logicBuilderCommonPath))
                        {
                        PlugIn plugIn = context.CreateInstanceProxy<PlugIn>(new object[] { context.BasePath });
                        plugInVersionCache = plugIn.GetAllPlugInVersions();
                     }
                }
                    return plugInVersionCache;
            }
        }

        public Version[] GetPlugInVersions(Guid plugInGuid)
        {
            lock (this)
            {
                 // Called only to fill the cache; the nested lock on the same object does not
                 // block because Monitor locks are reentrant for the owning thread.
                 GetAllPlugInVersions();
                Version[] versions = null;
                // TryGetValue leaves versions null for an unknown guid, so null is returned in
                // that case.
                plugInVersionCache.TryGetValue(plugInGuid, out versions);
                return versions;
            }
        }

        public void ClearPlugInVersionCache()
        {
            lock (this)
            {
                plugInVersionCache = null;
            }
        }
    }
}
