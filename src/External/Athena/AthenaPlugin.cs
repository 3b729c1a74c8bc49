/*
 * Encodes a smart card for a print row by moving the card to an encoding station and running an
 * external tool against it. Encode loads settings from an XML file named after the plugin
 * assembly, checks the tool path, builds a printer controller, moves the card, pauses, then starts
 * the tool. In one mode the tool's trimmed standard output must equal a configured value within a
 * timeout; in the other a modal form waits on the process. Any failure after the move ejects the
 * card and rethrows. The remaining interface members do nothing or return fixed results.
 */
using BLM;

using log4net;
using Plugins.Common;

using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Plugins.Athena
{
    public class AthenaPlugin : Plugin, ISmartCardPlugin
    {
        private IProductionProject project;

        public AthenaPlugin(IPluginHost host) : base(host)
        {
            Logger.Debug($"AthenaPlugin ctor");

            // With `as`, project is null when the host does not implement IProductionProject, and
            // CreatePrinterController reads the printer name from it.
            project = Host as IProductionProject;
        }

        public void Encode(PrintRowEventArgs args)
        {
            Logger.Debug($"AthenaPlugin.Encode");

            // Set only after MoveToStation returns, so a config error or a failed move does not
            // trigger an eject in the catch block.
            bool isMovedToStation = false;
            IPrinterController printerController = null;

            try
            {
                var config = LoadConfig(args.Report);
                ValidateConfig(config);
                printerController = CreatePrinterController(config);
                
                object station = printerController.CardTypeNameToStation(config.CardType);
                
                args.Report.Message($"Moving card to station: {station}");
                printerController.MoveToStation(station);
                isMovedToStation = true;

                Logger.Debug($"Waiting after card was moved: {config.WaitAfterMoveCardSecs}");
                // Seconds become milliseconds, e.g. 3 gives 3000 ms; 0 means no pause.
                Thread.Sleep(config.WaitAfterMoveCardSecs * 1000);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = config.FilePath;
                // The tool runs from its own folder, so relative paths it uses resolve there.
                psi.WorkingDirectory = Path.GetDirectoryName(config.FilePath);

                // Only this mode passes Parameters and captures output; redirecting standard
                // output requires UseShellExecute to be false. In WaitForExit mode no arguments
                // are set.
                if (config.Mode == AthenaConfigMode.PassParametersAndValidateOutput)
                {
                    psi.Arguments = config.Parameters;
                    psi.RedirectStandardOutput = true;
                    psi.UseShellExecute = false;
                }

                args.Report.Message($"Executing Athena external tool from: " + config.FilePath);
                args.Report.Message($"    Mode: {config.Mode}");
                args.Report.Message($"    Arguments: " + config.Parameters);

                Logger.Debug("Starting Athena external tool");
                Logger.Debug("    FileName = " + psi.FileName);
                Logger.Debug("    WorkingDirectory = " + psi.WorkingDirectory);
                Logger.Debug("    Arguments = " + psi.Arguments);
                Logger.Debug("    RedirectStandardOutput = " + psi.RedirectStandardOutput.ToString());
                Logger.Debug("    UseShellExecute = " + psi.UseShellExecute.ToString());

                Process process = Process.Start(psi);

                if (config.Mode == AthenaConfigMode.PassParametersAndValidateOutput)
                {
                    // Reading starts before waiting so the child cannot stall on a full output
                    // pipe while this thread blocks in WaitForExit.
                    Task<string> output = process.StandardOutput.ReadToEndAsync();
                    Logger.Debug($"Waiting after executing Athena external tool: " 
                        + config.TimeoutSecs);
                    
                    // TimeoutSecs is in seconds, e.g. 30 waits up to 30000 ms; on expiry the
                    // process is killed and the exception reaches the catch block, which ejects
                    // the card.
                    if (!process.WaitForExit(config.TimeoutSecs * 1000))
                    {
                        process.Kill();
                        throw new TimeoutException("Timeout while waiting for Athena plugin to complete");
                    }

                    args.Report.Message("Reading external tool result");
                    Logger.Debug("Reading Athena external tool standard output");
                    // Trailing CR and LF are stripped so a tool printing "OK\r\n" matches "OK";
                    // the comparison below is exact and case-sensitive.
                    string stdout = output.Result.TrimEnd('\r', '\n');
                    Logger.Debug("Output is: " + stdout);

                    if (stdout != config.SuccessValue)
                    {
                        throw new Exception("Athena plugin result: " + stdout +
                            " is different from expected: " + config.SuccessValue);
                    }

                    args.Report.Message("Result is as expected: " + stdout);
                }
                else
                {
                    args.Report.Message("    Openning waiting form");
                    // The form is given the process and decides the outcome; any dialog result
                    // other than OK counts as failure.
                    using (FormWaitForPlugin form = new FormWaitForPlugin(process))
                    {
                        if(form.ShowDialog() != DialogResult.OK)
                        {
                            throw new Exception("Error retruned from Athena plugin");
                        }
                    }

                    args.Report.Message($"External application was closed");
                }
            }
            catch
            {
                // Ejecting returns the card from the station on any error after the move; the bare
                // throw keeps the original exception and stack trace.
                if (isMovedToStation)
                {
                    printerController.Eject();
                }

                throw;
            }
        }

        /// <summary>
        /// Both implementations receive the project's printer name; MoveCardUsingFargoSDK alone
        /// picks which one.
        /// </summary>
        private IPrinterController CreatePrinterController(AthenaConfig config)
        {
            string printerName = project.GetPrinterName();

            if(config.MoveCardUsingFargoSDK)
            {
                Logger.Debug("Creating PrinterControllerOnFargoSDK");
                return new PrinterControllerOnFargoSDK(printerName);
            }
            else
            {
                Logger.Debug("Creating PrinterControllerOnOldPrinter");
                return new PrinterControllerOnOldPrinter(printerName);
            }
        }

        private void ValidateConfig(AthenaConfig config)
        {
            // Only FilePath is checked; a null or empty path also fails File.Exists and throws
            // here.
            if (!File.Exists(config.FilePath))
            {
                throw new ArgumentException("Invalid Athena configuration. File path: "
                    + config.FilePath + " does not exist");
            }
        }

        private AthenaConfig LoadConfig(IPrintReport report)
        {
            Logger.Debug($"Loading Athena configuration");

            // The config path follows the assembly file name, e.g. AthenaPlugin.dll maps to
            // Plugins\AthenaPlugin.xml under the application base directory.
            string fileName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            string pluginsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            string configFile = Path.Combine(pluginsFolder, Path.GetFileNameWithoutExtension(fileName) + ".xml");

            Logger.Debug("Loading plugin configuration from: " + configFile);

            AthenaConfig config;
            using (StreamReader configStream = File.OpenText(configFile))
            {
                config = (AthenaConfig)AthenaConfig.Serializer.Deserialize(configStream);
            }


            // Defaults are applied before the dump so the log shows the values Encode will
            // actually use.
            FillConfigDefaults(config);
            DumpConfig(config);

            return config;
        }

        private void DumpConfig(AthenaConfig config)
        {
            Logger.Debug($"AthenaConfig");
            Logger.Debug($"    Mode = {config.Mode}");
            Logger.Debug($"    CardType = {config.CardType}");
            Logger.Debug($"    FilePath = {config.FilePath}");
            Logger.Debug($"    MoveCardUsingFargoSDK = {config.MoveCardUsingFargoSDK}");
            Logger.Debug($"    Parameters = {config.Parameters}");
            Logger.Debug($"    SuccessValue = {config.SuccessValue}");
            Logger.Debug($"    TimeoutSecs = {config.TimeoutSecs}");
            Logger.Debug($"    WaitAfterMoveCardSecs = {config.WaitAfterMoveCardSecs}");
        }

        private void FillConfigDefaults(AthenaConfig config)
        {
            // Only Mode gets a default; absent numeric elements stay 0 and absent strings stay
            // null.
            if(config.Mode == null)
            {
                Logger.Debug("AthenaConfig.Mode is empty and will be set to PassParametersAndValidateOutput");
                config.Mode = AthenaConfigMode.PassParametersAndValidateOutput;
            }
        }

        /// <summary>
        /// Remaining interface members: queries pass through unchanged, there are no primary keys,
        /// login always succeeds and the print hooks do nothing.
        /// </summary>
        public string FixQueryExpression(string query) => query;
        public DataColumn[] PrimaryKeys { get => null; }
        public bool Login() => true;

        public object CreateCustomData() => null;
        public void OnPrintRowBegin(PrintRowEventArgs args) { }
        public void OnPrintRowComplete(PrintRowEventArgs args) { }
        public void OnPrintRowCancel(PrintRowEventArgs args) { }
        public void OnPrintRowFail(PrintRowEventArgs args) { }
        public void OnPrintRowEnd(PrintRowEventArgs args) { }

        public void OnImageCapture(DataRow row) { }
        public void SetReport(IPrintReport report) { }
        public void OnPrintBegin() { }
        public void OnPrintEnd() { }
        /// <summary>
        /// Each access returns the shared logger instance rather than a per-class logger.
        /// </summary>
        public ILog Logger => global::Common.Logger.Instance;
    }
}
