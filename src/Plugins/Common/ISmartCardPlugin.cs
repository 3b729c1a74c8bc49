/*
 * Contract for a plug-in that encodes a smart card for one print row.
 */
using BLM;

namespace Plugins.Common
{
    public interface ISmartCardPlugin
    {
        void Encode(PrintRowEventArgs args);
    }
}
