// Example host: does the card production application's part (the application is not here)
// and asks the Athena plug-in to encode one card.
using BLM;
using log4net.Config;
using Plugins.Athena;
using Plugins.Common;
using System;

namespace Host
{
    public class Program : IProductionProject, IPrintReport
    {
        private readonly string printerName;

        private Program(string printerName)
        {
            this.printerName = printerName;
        }

        public string GetPrinterName() => printerName;

        public void Message(string message) => Console.WriteLine(message);

        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            Program project = new Program(args[0]);
            ISmartCardPlugin plugin = new AthenaPlugin(project);

            try
            {
                plugin.Encode(new PrintRowEventArgs { Report = project });
                Console.WriteLine("Card encoded");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
