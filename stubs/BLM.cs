// Stand-in for the card production application's plug-in interface (namespace BLM); the application is not here.
using System;

namespace BLM
{
    public interface IPluginHost
    {
    }

    public interface IProductionProject : IPluginHost
    {
        string GetPrinterName();
    }

    public interface IPrintReport
    {
        void Message(string message);
    }

    public class PrintRowEventArgs : EventArgs
    {
        public IPrintReport Report { get; set; }
    }
}
