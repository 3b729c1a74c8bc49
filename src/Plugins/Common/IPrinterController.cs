/*
 * Drives a card printer: map a card type name to a station, move the card there, or eject it.
 */
namespace Plugins.Common
{
    public interface IPrinterController
    {
        object CardTypeNameToStation(string cardTypeName);
        void MoveToStation(object station);
        void Eject();
    }
}
