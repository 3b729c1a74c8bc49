// Stand-ins for the card printer controllers (the printer maker's SDK and the older printer's driver);
// the printer is not here: each move and eject is only logged.
namespace Plugins.Common
{
    public abstract class PrinterControllerStandIn : IPrinterController
    {
        private readonly string printerName;

        protected PrinterControllerStandIn(string printerName)
        {
            this.printerName = printerName;
        }

        public object CardTypeNameToStation(string cardTypeName) => cardTypeName;

        public void MoveToStation(object station) =>
            global::Common.Logger.Instance.Info($"{GetType().Name} {printerName}: card moved to station {station}");

        public void Eject() => global::Common.Logger.Instance.Info($"{GetType().Name} {printerName}: card ejected");
    }

    public class PrinterControllerOnFargoSDK : PrinterControllerStandIn
    {
        public PrinterControllerOnFargoSDK(string printerName) : base(printerName)
        {
        }
    }

    public class PrinterControllerOnOldPrinter : PrinterControllerStandIn
    {
        public PrinterControllerOnOldPrinter(string printerName) : base(printerName)
        {
        }
    }
}
