/*
 * Reads the command-line arguments into flags and then starts one of three modes: the setup form,
 * an unattended scan through SimSetupC3K, or the main FormSimC3K window. Arguments are matched by
 * prefix in several independent checks, so a single argument can set more than one flag. A help
 * request, a malformed "#" argument or any exception during parsing shows a message box and
 * returns -1. Otherwise the scan's ExitCode, or 1 for both form modes, is returned and also stored
 * in Environment.ExitCode.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Setup;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    internal static class Program
    {
        /// <summary>Der Haupteinstiegspunkt für die Anwendung.</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Address list file used when no -AddressList argument is given.
            var fileName = "simc3k.a01";
            var setup = false;
            var scan = false;
            var optionalArguments = false;
            var chamberIndex = 1;
            var ipAddress = string.Empty;
            // This is the default port. A positional "#" argument overrides it.
            ushort port = 2048;
            var overwriteConfiguration = false;
            var ignoreSerial = false;
            var setSerialToChamberName = false;
            var ignoreNumberOfProfilesAndMessages = false;
            string chamberName = string.Empty, measurePath = string.Empty, programPath = string.Empty;
            
            //Mit EnableVisualStyles kann man einstellen, dass auf einem Betriebssystem das
            //eine eigene Formdarstellung hat (z.B. XP) die .Net-Formdarstellung benutzt wird.
            //SetCompatibleTextRenderingDefault: false, bei TextRenderer
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {

                // With no arguments every default applies and the main form opens with the default
                // address list.
                if (args.Length != 0)
                {
                    foreach (var argument in args)
                    {
                        var arg = argument.Trim();

                        // -IS and -CCN are tested on their own, so they combine with any other
                        // switch.
                        if (arg.StartsWith("-IS"))
                        {
                            ignoreSerial = true;
                        }

                        if (arg.StartsWith("-CCN"))
                        {
                            setSerialToChamberName = true;
                        }

                        // Only the first matching prefix of -INPM, -AddressList and -setup takes
                        // effect for one argument; prefix matching means "-setupX" also sets
                        // setup.
                        if (arg.StartsWith("-INPM"))
                        {
                            ignoreNumberOfProfilesAndMessages = true;
                        }
                        else if (arg.StartsWith("-AddressList"))
                        {
                            // For "-AddressList#list.a02" the file name becomes "list.a02".
                            fileName = arg.Replace("-AddressList#", "");
                        }
                        else if (arg.StartsWith("-setup"))
                        {
                            setup = true;
                        }

                        // This chain runs separately from the one above, so an argument can match
                        // both a switch there and one here.
                        if (arg.StartsWith("-O"))
                        {
                            overwriteConfiguration = true;
                        }
                        else if (arg.StartsWith("#"))
                        {
                            // Because the argument starts with "#", the first split element is
                            // empty; "#2#host#2049#x" gives 5 parts, setting chamber 2, host and
                            // port 2049.
                            var argSplit = arg.Split('#');

                            if (argSplit.Length == 5 || argSplit.Length == 8) //Simp/chn im HMI-Programm wollen nur 5 Params uebergeben
                            {
                                try
                                {
                                    chamberIndex = Convert.ToInt32(argSplit[1]);
                                    ipAddress = argSplit[2];
                                    port = Convert.ToUInt16(argSplit[3]);
                                    // Overwriting is also switched on when the fourth value
                                    // contains either flag text.
                                    if (argSplit[4].Contains("PFI=TRUE") || argSplit[4].Contains("O=TRUE")) overwriteConfiguration = true;
                                    scan = true;
                                    // The three extra values in the 8-part form switch the scan to
                                    // the constructor with the optional arguments.
                                    if (argSplit.Length == 8)
                                    {
                                        chamberName = argSplit[5];
                                        measurePath = argSplit[6];
                                        programPath = argSplit[7];
                                        optionalArguments = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    Application.Exit();
                                    MessageBox.Show(Resources.MSG_ArgumentsException + Resources.NewLine + Resources.NewLine + Resources.NewLine + Resources.MSG_PossibleArguments, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return -1;
                                }
                            }
                            else
                            {
                                MessageBox.Show(Resources.MSG_ArgumentsException + Resources.NewLine + Resources.NewLine + Resources.NewLine + Resources.MSG_PossibleArguments, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return -1;
                            }
                        }
                        else if (arg.StartsWith("/?") || arg.StartsWith("-?"))
                        {
                            MessageBox.Show( Resources.MSG_PossibleArguments, Resources.MSG_Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return -1;
                        }

                        // The culture name is taken from the untrimmed argument after its first 6
                        // characters, for example "-lang=de". An unknown culture throws and ends
                        // in the generic error box. Without -lang the UI culture follows the
                        // formatting culture.
                        if (arg.StartsWith("-lang"))
                        {
                            var culture = new CultureInfo(argument.Remove(0, 6));
                            Thread.CurrentThread.CurrentUICulture = culture;
                            if (!culture.IsNeutralCulture)
                            {
                                Thread.CurrentThread.CurrentCulture = culture;
                            }
                        }
                        else if (!Array.Exists(args, a => a.Trim().StartsWith("-lang")))
                        {
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.MSG_Exception + Resources.Combination + ex.Message + Resources.NewLine + Resources.NewLine + Resources.MSG_PossibleArguments, Resources.MSG_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        

            // 1 stays the exit code for the setup and main form modes.
            var exitCode = 1;
            // setup is checked first, so with both -setup and a "#" argument the setup form opens
            // and no scan runs.
            if (setup)
            {
                Application.Run(new FormSimSetupC3K(fileName, overwriteConfiguration));
            }
            else if (scan)
            {
                // The name is read from the chamber exactly when none is given.
                var simSetupC3K = optionalArguments ? new SimSetupC3K(fileName, chamberIndex, ipAddress, port, overwriteConfiguration, chamberName.Equals(string.Empty), chamberName, measurePath, programPath) : new SimSetupC3K(fileName, chamberIndex, ipAddress, port, overwriteConfiguration);
                simSetupC3K.StartScan();
                exitCode = simSetupC3K.ExitCode;
            }
            else
            {
                // The three switches reach only the main form; setup and scan ignore them.
                Application.Run(new FormSimC3K(fileName, ignoreSerial, setSerialToChamberName, ignoreNumberOfProfilesAndMessages));
            }

            Environment.ExitCode = exitCode;
            return exitCode;
        }
    }
}
