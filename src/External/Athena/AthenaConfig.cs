/*
 * Holds the plugin's settings as read from XML through the shared serializer; Mode is nullable so
 * a missing element can be detected and defaulted, and the enum chooses how the external tool is
 * run and judged.
 */
using System.Xml.Serialization;

namespace Plugins.Athena
{
    public class AthenaConfig
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AthenaConfig));

        public AthenaConfigMode? Mode { get; set; }
        public string FilePath { get; set; }
        public string Parameters { get; set; }
        public string SuccessValue { get; set; }
        public int WaitAfterMoveCardSecs { get; set; }
        public int TimeoutSecs { get; set; }
        public bool MoveCardUsingFargoSDK { get; set; }
        public string CardType { get; set; }
    }

    public enum AthenaConfigMode
    {
        PassParametersAndValidateOutput = 0,
        WaitForExit = 1
    }

}
