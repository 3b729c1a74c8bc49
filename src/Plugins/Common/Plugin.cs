/*
 * Base for plug-ins that keeps the host passed in at construction.
 */
using BLM;

namespace Plugins.Common
{
    public abstract class Plugin
    {
        protected Plugin(IPluginHost host)
        {
            Host = host;
        }

        public IPluginHost Host { get; }
    }
}
