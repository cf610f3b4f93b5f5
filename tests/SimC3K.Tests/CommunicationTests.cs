/*
 * Drives the chamber driver end to end against a Bench, which supplies a chamber configuration, a
 * simulated controller with variables and files, an init folder and a report per chamber. Each
 * test first sets up the chamber and the controller. It then starts communication with StartOnline
 * or Start, and either asserts at once or polls with Bench.WaitFor until the communication loop
 * has produced a visible result. Inputs go in through controller variables and files, chamber
 * values, the queue file and the UM folder. Results are read back from the same places and from
 * CommunicationMode, GetComment and the report.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using Modes = ObriRa.DALNOLOR.Simpati.Driver.C3K.SimpatiChamber.CommunicationModes;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>Each chamber's communication through the address list and StartCommunication.</summary>
    public class CommunicationTests
    {
        /// <summary>
        /// Starts one chamber against a controller that holds program files and checks the start-up
        /// handshake: the serial is found, the master file is claimed, the date and driver version
        /// are written, the program list is rewritten and the program info is copied to the init
        /// folder.
        /// </summary>
        [Fact]
        public void ChamberComesOnline()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001", "HMI.Prog.ProgTyp[1]=1");
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/simprog_dummy"), string.Empty);
                Directory.CreateDirectory(bench.DeviceFile("127.0.0.1", "pac3000/SimProg"));
                // This programinfo.c01 on the controller is the source of the proginfo.c01 that is
                // checked at the end.
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/programinfo.c01"), "Standard\n");
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P005.txt"), "text");
                // The list line "005,Warmup,100" is expected back as "005,Warmup,4,1", so start-up
                // rewrites the program list instead of leaving it as found.
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/proglist.l01"), "005,Warmup,100\r\n");

                var chamber = bench.StartOnline();

                Assert.Equal(Modes.SimpacComSuccessfully, chamber.CommunicationMode);
                Assert.Equal(40, chamber.HmiVersion);
                Assert.Contains("Found Simpac with serial number", bench.Report(1));
                Assert.Contains("QualifiedHostName;", File.ReadAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimpatiMaster")));
                // Date and version are stored as quoted strings, hence the leading quote in both
                // checks.
                Assert.StartsWith("\"", bench.Variable("127.0.0.1", "HMI.ChbMode.DateTime"));
                Assert.StartsWith("\"1.0", bench.Variable("127.0.0.1", "HMI.ChbInfo.SimC3KVer"));
                Assert.Equal("005,Warmup,4,1\r\n", File.ReadAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/proglist.l01")));
                // The program info is downloaded after the chamber is online, so the test waits
                // for the file instead of asserting it at once.
                Bench.WaitFor(() => File.Exists(bench.InitFile("proginfo.c01")), "proginfo downloaded");
                Assert.Equal("Standard", File.ReadAllText(bench.InitFile("proginfo.c01")).Trim());
            }
        }

        /// <summary>
        /// Checks that one poll cycle maps controller variables onto chamber values, pulls extra
        /// variables named in a side file, writes power-fail settings in extern mode and keeps
        /// toggling the watchdog.
        /// </summary>
        [Fact]
        public void OnlineChamberIsPolledIntoSimpati()
        {
            using (var bench = new Bench())
            {
                // extra.txt names two more controller variables, each with an input number:
                // RefSrc_LastCal for analog input 4 and DoorLocked for input 5. NumAnalogIns=5
                // makes room for both.
                File.WriteAllText(bench.InitFile("extra.txt"), "RefSrc_LastCal,4,1\nDoorLocked,5,2\n");
                File.WriteAllText(bench.InitFile("simc3k.a01"), "127.0.0.1,2048,800-001,1,extra.txt\n");
                bench.Chamber(1, "127.0.0.1", "800-001", "NumAnalogIns=5", "AnalogInput[2].Id=1000", "AnalogInput[2].LName=Box.Temp",
                    "AnalogInput[3].Id=1001", "AnalogInput[3].LName=Box.Limit", "AnalogInput[3].Value=42.5");
                // The address list is written again after Chamber, so the line that carries
                // extra.txt as its last field is the one read at start.
                File.WriteAllLines(bench.InitFile("simc3k.a01"), new[] { "127.0.0.1,2048,800-001,1,extra.txt" });
                bench.Device("127.0.0.1", "800-001",
                    "HMI.CV[1].AV=23.5", "HMI.CV[1].SP=25", "HMI.CV[1].AV_ALL=-40", "HMI.CV[1].AV_ALH=180", "HMI.CV[1].AV_WLL=-30", "HMI.CV[1].AV_WLH=170",
                    "HMI.SV[1].SP=40", "HMI.MV[1].AV=21.7", "HMI.MV[1].AV_ALH=99", "HMI.CT[1].AV=1234", "HMI.CT[1].AV_ALH=5000",
                    "HMI.DO[1].FeedBack=TRUE", "HMI.DI[1].InputVal=TRUE", "HMI.MS[1].MsgActive=TRUE", "HMI.MS[1].Text=\"Door is open\"", "Box.Temp=19.5", "Box.Limit=0",
                    "RefSrc_LastCal=15.03.2024", "DoorLocked=TRUE", "P_PFMode=0");

                var chamber = bench.StartOnline();
                // Error status is read at the end of a poll cycle. Once it turns True, every value
                // asserted below has been read at least once.
                Bench.WaitFor(() => bench.Value(1, "Error[1].Status") == "True", "status read, messages last");

                Assert.Equal("23.5", bench.Value(1, "Controller[1].ActualValue"));
                Assert.Equal("25", bench.Value(1, "Controller[1].SetpointValue"));
                Assert.Equal("-40", bench.Value(1, "Controller[1].AlarmMin"));
                Assert.Equal("170", bench.Value(1, "Controller[1].WarnMax"));
                Assert.Equal("40", bench.Value(1, "AnalogOutput[1].Value"));
                Assert.Equal("21.7", bench.Value(1, "AnalogInput[1].Value"));
                Assert.Equal("99", bench.Value(1, "AnalogInput[1].AlarmMax"));
                // Input 2 is tied to Box.Temp and takes its 19.5 from the controller. Input 3,
                // tied to Box.Limit, goes the other way: its 42.5 replaces the 0 set on the
                // controller.
                Assert.Equal("19.5", bench.Value(1, "AnalogInput[2].Value"));
                Assert.Equal("42.5", bench.Variable("127.0.0.1", "Box.Limit"));
                // The controller text in day.month.year form arrives as a number made of two-digit
                // year, month and day, so the value set above reads 240315.
                Assert.Equal("240315", bench.Value(1, "AnalogInput[4].Value"));
                Assert.Equal("0", bench.Value(1, "AnalogInput[5].Value"));
                Assert.Equal("1234", bench.Value(1, "Counter[1].Value"));
                Assert.Equal("1", bench.Value(1, "DigitalOutput[1].Value"));
                Assert.Equal("1", bench.Value(1, "DigitalOutput[2].Value"));
                Assert.Equal("1", bench.Value(1, "DigitalInput[3].Value"));
                Assert.Equal("True", bench.Value(1, "Error[1].Status"));
                // The controller's message text is appended after " | " to the first part of the
                // error text.
                Assert.Equal("Door open | Door is open", bench.Value(1, "Error[1].Text"));
                Assert.Equal(12.5, chamber.GetCpuLoad());
                Assert.Equal("12.5", bench.Value(1, "CpuLoad"));
                // Only the bit with value 2 of OperatingState is checked, together with the
                // "Extern mode" report line.
                Assert.Equal(2, int.Parse(bench.Value(1, "OperatingState")) & 2);
                Assert.Contains("Extern mode", bench.Report(1));
                // P_PFMode was 0 on the controller. In extern mode the chamber's own power-fail
                // settings are written, so the controller ends with mode 2 and a time of 30.
                Assert.Equal("2", bench.Variable("127.0.0.1", "P_PFMode"));
                Assert.Equal("30", bench.Variable("127.0.0.1", "P_PFTime"));
                var alive = bench.Variable("127.0.0.1", "HMI.ChbMode.SimDrvAlive");
                // The watchdog variable is captured once and must then change, which shows the
                // loop keeps writing after the first cycle.
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.ChbMode.SimDrvAlive") != alive, "watchdog toggled");
            }
        }

        /// <summary>
        /// With EnWriteAcs set to zero the chamber runs in intern mode. The power-fail values then
        /// flow from the controller into the chamber, the reverse of the extern case.
        /// </summary>
        [Fact]
        public void InternModeTakesThePowerFailSettingsFromTheController()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001", "HMI.ChbMode.EnWriteAcs=16#00000000", "P_PFMode=2", "P_PFTime=45", "P_PFToleranceVal=1.5");

                bench.StartOnline();
                // 2.5 is the delta held before the read. Waiting until the delta differs and the
                // time reads 45 makes sure both values came from the controller.
                Bench.WaitFor(() => bench.Value(1, "PowerFailureTime") == "45" && bench.Value(1, "PowerFailureDelta") != "2.5", "power-fail settings read");

                Assert.Equal("1.5", bench.Value(1, "PowerFailureDelta"));
                // The 0x8000 bit of OperatingMode is checked alongside the "Intern mode" report
                // line.
                Assert.Equal(0x8000, int.Parse(bench.Value(1, "OperatingMode")) & 0x8000);
                Assert.Contains("Intern mode", bench.Report(1));
            }
        }

        [Fact]
        public void QueuedRequestsReachTheController()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                Directory.CreateDirectory(bench.DeviceFile("127.0.0.1", "pac3000/SimProg"));
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P005.b01"), "binary");
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P005.txt"), "text");
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P006.b01"), "binary only");
                bench.StartOnline();

                // Each queue line is one request. "30,5" with a decimal comma reaches the
                // controller as 30.5. Digital output 1 lands on StartMode and output 2 on
                // HMI.DO[1]. QUIT sets MS_QuitAll, and DELPRG removes a program by number.
                File.WriteAllLines(bench.InitFile("queue.c01"), new[] { "CV;1;30,5", "SV;1;60", "DO;1;0", "DO;2;1", "QUIT", "DELPRG;5", "DELPRG;6" });
                // The wait is on the report for the last line, DELPRG;6, so the checks below
                // assume the queue is worked in file order.
                Bench.WaitFor(() => bench.Report(1).Contains("Delete Program from Control?:On06To-Automatic_Program_006"), "programs deleted");

                Assert.Equal("30.5", bench.Variable("127.0.0.1", "HMI.CV[1].SP"));
                Assert.Equal("60", bench.Variable("127.0.0.1", "HMI.SV[1].SP"));
                Assert.Equal("0", bench.Variable("127.0.0.1", "HMI.ChbMode.StartMode"));
                Assert.Equal("TRUE", bench.Variable("127.0.0.1", "HMI.DO[1].SP"));
                Assert.Equal("TRUE", bench.Variable("127.0.0.1", "HMI.MS_QuitAll"));
                // Program 5 had both a .b01 and a .txt file; after the delete its .b01 is gone and
                // slot 5 is marked unused.
                Assert.Equal("False", bench.Value(1, "ZpgPrg[5].Used"));
                Assert.False(File.Exists(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P005.b01")));
                // Program 6 had only a .b01 file and is still reported as deleted.
                Assert.Contains(";Delete Program from Control?:On06To-Automatic_Program_006", bench.Report(1));
            }
        }

        [Fact]
        public void ProgramsAreTransferredBothWays()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                Directory.CreateDirectory(bench.DeviceFile("127.0.0.1", "pac3000/SimProg"));
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/programinfo.c02"), "Standard\n");
                // The local program in SIMPROG is sent unchanged, and its name without extension
                // becomes the list entry on the controller.
                File.WriteAllText(Path.Combine(bench.Home, "SIMPROG", "Warmup.txt"), "Profile=Standard\n\n1;00:10:00;25\n");
                bench.StartOnline();
                Bench.WaitFor(() => File.Exists(bench.InitFile("proginfo.c01")), "proginfo downloaded");

                // ZpgPrgMode 2 asks for a transfer to the controller into slot ZpgDownPrgNumber.
                // The mode is set back to 0 when the transfer is done, which is what the wait
                // watches.
                bench.SetValues(1, "ZpgPrgDownName=Warmup.txt", "ZpgDownPrgNumber=3", "ZpgPrgMode=2");
                Bench.WaitFor(() => bench.Value(1, "ZpgPrgMode") == "0", "transfer to the controller");

                // Slot 3 becomes P003.b01 with the same content, plus a P003.txt and a
                // "003,Warmup," list line.
                Assert.Equal("Profile=Standard\n\n1;00:10:00;25\n", File.ReadAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P003.b01")));
                Assert.True(File.Exists(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/P003.txt")));
                Assert.Equal("True", bench.Value(1, "ZpgPrg[3].Used"));
                Assert.Contains("003,Warmup,", File.ReadAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimProg/proglist.l01")));
                Assert.Contains("Transfer program to control:Warmup", bench.Report(1));

                // Mode 4 transfers back from the controller. ZpgDownPrgNumber still holds 3, and
                // ZpgPrgDownName now names the local target, which gives Back.txt and Back.b01.
                bench.SetValues(1, "ZpgPrgDownName=Back", "ZpgPrgMode=4");
                Bench.WaitFor(() => bench.Value(1, "ZpgPrgMode") == "0", "transfer from the controller");

                Assert.Contains("1;00:10:00;25", File.ReadAllText(Path.Combine(bench.Home, "SIMPROG", "Back.txt")));
                Assert.True(File.Exists(Path.Combine(bench.Home, "SIMPROG", "Back.b01")));
                Assert.Contains("Transfer program from control:Program placeCombination03CombinationToCombinationBack", bench.Report(1));
            }
        }

        [Fact]
        public void AutomaticProgramStartsAndReportsItsState()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001", "ZpgPrgNum[0]=3", "ZpgTotalLoops[0]=2", "ZpgForerunTime=90", "ZpgPrgName=Warmup");
                bench.Device("127.0.0.1", "800-001");
                bench.StartOnline();

                // Mode 8 starts the program set in the chamber. Number, loop count and forerun
                // time are copied to ProfileNo, ProfileCycles and LeadTime, and bit 1 of
                // Prog.Control is set.
                bench.SetValues(1, "ZpgPrgMode=8");
                Bench.WaitFor(() => bench.Value(1, "ZpgPrgMode") == "0", "auto start");

                Assert.Equal("3", bench.Variable("127.0.0.1", "HMI.Prog.ProfileNo"));
                Assert.Equal("90", bench.Variable("127.0.0.1", "HMI.Prog.LeadTime"));
                Assert.Equal("2", bench.Variable("127.0.0.1", "HMI.Prog.ProfileCycles"));
                Assert.Equal(1, int.Parse(bench.Variable("127.0.0.1", "HMI.Prog.Control")) & 1);
                // 90 seconds of forerun appear in the report as 00:01:30.
                Assert.Contains("Auto start:Warmup,Advance time00:01:30", bench.Report(1));

                // The controller now reports a running program: status bit, name, segment 4, and a
                // start time written as year-month-day-hour-minute-second joined by dashes.
                bench.SetVariables("127.0.0.1", "HMI.Prog.Status=16#00000001", "HMI.Prog.ProfileName=Warmup", "HMI.Prog.Segment=4", "HMI.Prog.StartTime=2026-6-6-13-47-23");
                // The expected start is the controller time read as local time and converted to
                // whole seconds since 1970 UTC. In a UTC+2 zone, for example, the local 13:47:23
                // counts as 11:47:23 UTC.
                var started = ((uint)(new DateTime(2026, 6, 6, 13, 47, 23).ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
                // The start time is read last, so once it matches, the segment and operating mode
                // below are current.
                Bench.WaitFor(() => bench.Value(1, "ZpgTimeStart") == started, "running program read, start time last");

                Assert.Equal("4", bench.Value(1, "ZpgPrgActLine[0]"));
                Assert.Equal(4, int.Parse(bench.Value(1, "OperatingMode")) & 4);
            }
        }

        [Fact]
        public void UserRightsFilesAreSentAndDeletedOnTheController()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                Directory.CreateDirectory(bench.InitFile("UM"));
                // The local file ends in _001. On the controller it appears as
                // UM/chamberRights.urc, and the local copy is deleted after a successful transfer.
                File.WriteAllText(Path.Combine(bench.InitFile("UM"), "chamberRights_001.urc"), "rights");
                bench.StartOnline();

                Bench.WaitFor(() => File.Exists(bench.DeviceFile("127.0.0.1", "UM/chamberRights.urc")), "rights sent");
                Bench.WaitFor(() => !File.Exists(Path.Combine(bench.InitFile("UM"), "chamberRights_001.urc")), "local file removed");
                Assert.Contains("User management file successfully transfered!", bench.Report(1));

                // An empty .del file with the same base name asks for removal on the controller.
                // The wait allows 45 seconds.
                File.WriteAllText(Path.Combine(bench.InitFile("UM"), "chamberRights_001.del"), string.Empty);
                Bench.WaitFor(() => !File.Exists(bench.DeviceFile("127.0.0.1", "UM/chamberRights.urc")), "rights deleted", 45);
                Assert.Contains("User management file successfully removed!", bench.Report(1));
            }
        }

        [Fact]
        public void ArchiveFilesMoveFromTheUsbStickIntoSimpati()
        {
            using (var bench = new Bench())
            using (LocalTime.AfterThreeInTheMorning())
            {
                // The day is taken inside the LocalTime scope, so it matches the local day that
                // tells today's files from older ones.
                var today = DateTime.Now.ToString("yyyy-MM-dd");
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                Directory.CreateDirectory(bench.DeviceFile("127.0.0.1", "USB"));
                // An older day and today each get a .h and a .r file whose content is the file's
                // own name, so a copied file can be matched by content.
                foreach (var file in new[] { "2026-01-01.h", "2026-01-01.r", today + ".h", today + ".r" })
                {
                    File.WriteAllText(bench.DeviceFile("127.0.0.1", "USB/" + file), file);
                }
                // bias.txt is written to the working directory and is expected to appear in the
                // controller's USB folder.
                File.WriteAllText("bias.txt", "bias:0");

                bench.StartOnline();
                // Older archives land in MEASURE with 01 added to the extension; today's files are
                // left on the controller.
                Bench.WaitFor(() => File.Exists(Path.Combine(bench.Home, "MEASURE", "2026-01-01.r01")), "archive moved");

                Assert.Equal("2026-01-01.h", File.ReadAllText(Path.Combine(bench.Home, "MEASURE", "2026-01-01.h01")));
                Bench.WaitFor(() => !File.Exists(bench.DeviceFile("127.0.0.1", "USB/2026-01-01.r")), "archive deleted on the controller");
                Assert.True(File.Exists(bench.DeviceFile("127.0.0.1", "USB/" + today + ".h")));
                Bench.WaitFor(() => File.Exists(bench.DeviceFile("127.0.0.1", "USB/bias.txt")), "bias file sent");
            }
        }

        [Fact]
        public void ChamberNameIsKeptEqualOnTheController()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001", "HMI.ChbInfo.Name=Old name");

                bench.StartOnline();

                // The first check runs before the first read of the write access, so the name
                // is written at the second one, a minute later.
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.ChbInfo.Name") == "\"Chamber A\"", "name written", 75);
            }
        }

        [Fact]
        public void TempCalcGetsTheReferenceValues()
        {
            using (var bench = new Bench())
            {
                // An output named AutoLinTab and inputs with ids 5001 and 5101 supply the
                // temperature 20 and humidity 55 that end up in the LT variables.
                bench.Chamber(1, "127.0.0.1", "800-001", "DigitalOutput[2].LName=AutoLinTab", "NumAnalogIns=3",
                    "AnalogInput[2].Id=5001", "AnalogInput[2].Value=20", "AnalogInput[3].Id=5101", "AnalogInput[3].Value=55");
                bench.Device("127.0.0.1", "800-001", "HMI.LT.MV_Status[1]=1", "HMI.DO[1].FeedBack=FALSE");

                bench.StartOnline();

                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.LT.MV_AV[1]") == "20", "temperature written");
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.LT.MV_AV_Hum") == "55", "humidity written");
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.LT.MV_StatusHum") == "1", "humidity active");
                // The output named AutoLinTab gets its id from the driver, and that id is read
                // back here.
                Assert.Equal("1234", bench.Value(1, "DigitalOutput[2].Id"));
                // Set_Auto_Adj is written last in each interval. Waiting for FALSE while the DO[1]
                // feedback is FALSE means the whole interval, RefTemp included, has been written.
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.LT.Set_Auto_Adj") == "FALSE", "first interval, adjustment last", 30);
                Assert.Equal("2", bench.Variable("127.0.0.1", "HMI.LT.RefTemp"));

                // Switching the feedback to TRUE gives a rising edge, which sets Set_Auto_Adj to
                // TRUE and changes RefTemp from 2 to 3.8.
                bench.SetVariables("127.0.0.1", "HMI.DO[1].FeedBack=TRUE");
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.LT.Set_Auto_Adj") == "TRUE", "adjustment on the rising edge", 30);
                Assert.Equal("3.8", bench.Variable("127.0.0.1", "HMI.LT.RefTemp"));
            }
        }

        [Fact]
        public void RestartEndsTheLoopAndStartsItAgain()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                var chamber = bench.StartOnline();

                // The restart count and time are checked right after the call, so
                // RestartCommunication has already set them when it returns.
                chamber.RestartCommunication();

                Assert.Equal(1u, chamber.NumRestarts);
                Assert.True(DateTime.UtcNow - chamber.LastCommunicationRestart < TimeSpan.FromSeconds(30));
                Assert.Contains("Communication start. Restart SimpatiCombinationSimpac lost:", bench.Report(1));
                // A queue written after the restart is carried out, which shows the new loop is
                // running.
                File.WriteAllText(bench.InitFile("queue.c01"), "SV;1;55\n");
                Bench.WaitFor(() => bench.Variable("127.0.0.1", "HMI.SV[1].SP") == "55", "the new loop carries the queue");
                Assert.Equal(SimpatiChamber.CommunicationModes.SimpacComSuccessfully, chamber.CommunicationMode);
            }
        }

        [Fact]
        public void LostControllerTakesTheChamberOffline()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                var chamber = bench.StartOnline();
                // The thread takes the chamber's named access mutex and ends without releasing it,
                // which leaves the mutex abandoned. In .NET the next WaitOne on such a mutex
                // throws AbandonedMutexException, and the chamber comment must not then report a
                // mutex failure.
                var holder = new Thread(() => new Mutex(false, "SIMC3K_CHAMBER_ACCESS_01").WaitOne());
                holder.Start();
                holder.Join();
                Assert.DoesNotContain("cannot access mutex", chamber.GetComment());

                // Moving the controller's folder away makes the controller unreachable at its
                // address, which drives the chamber offline.
                Directory.Move(Path.Combine(bench.Devices, "127.0.0.1"), Path.Combine(bench.Devices, "gone"));

                Bench.WaitFor(() => chamber.CommunicationMode == Modes.Offline, "offline");
                Assert.Contains("Be offline since", chamber.GetComment());
                // Once the chamber is offline, the comment opens with "- -- ".
                Assert.Equal("- -- ", chamber.GetComment().Substring(0, 5));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SerialMismatchDisablesUnlessIgnored(bool ignoreSerial)
        {
            // A serial mismatch disables the chamber unless the serial check is switched off. In
            // that case the chamber comes online, and the report names both numbers, the
            // controller's first.
            var expected = ignoreSerial ? Modes.SimpacComSuccessfully : Modes.Disabled;
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-999");

                var chamber = bench.Start(ignoreSerial: ignoreSerial);

                var report = ignoreSerial ? "WarningCheck of serial number was disabled800-999 | 800-001" : "An invalid serial number was entered.800-999";
                Bench.WaitFor(() => chamber.CommunicationMode == expected && bench.Report(1).Contains(report), expected + ", reported");
                if (!ignoreSerial) Assert.Contains("Communication with chamber was disabled", chamber.GetComment());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CountMismatchDisablesUnlessIgnored(bool ignoreCounts)
        {
            var expected = ignoreCounts ? Modes.SimpacComSuccessfully : Modes.Disabled;
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001", "HMI.MS_NumAct=3");

                var chamber = bench.Start(ignoreCounts: ignoreCounts);

                // The count mismatch comes from MS_NumAct=3 on the controller. When counts are
                // ignored there is no report to wait for, so the condition then needs only the
                // mode.
                Bench.WaitFor(() => chamber.CommunicationMode == expected && (ignoreCounts || bench.Report(1).Contains("does not match")), expected + ", reported");
                Assert.Equal(!ignoreCounts, bench.Report(1).Contains("number of profiles and messages does not match"));
            }
        }

        [Fact]
        public void SerialBecomesTheChamberNameWithCcn()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");

                // With serialToName the controller's serial becomes the chamber name, and the
                // change is reported.
                var chamber = bench.Start(serialToName: true);

                Bench.WaitFor(() => chamber.CommunicationMode == Modes.SimpacComSuccessfully, "online");
                Assert.Equal("800-001", chamber.ChamberName);
                Assert.Contains("Set chamber name to800-001", bench.Report(1));
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(-30)]
        public void MasterFileOfAnotherSimpatiDisablesWhileFresh(int ageMinutes)
        {
            // Age 0 means another host claimed the controller just now, so the chamber is disabled
            // and the master file is left as it is. A claim 30 minutes old counts as stale, and
            // this instance writes its own host over it.
            var expected = ageMinutes == 0 ? Modes.Disabled : Modes.SimpacComSuccessfully;
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                // The time stamp is written in UTC, shifted by the age in minutes.
                File.WriteAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimpatiMaster"),
                    $"TimeStamp;{DateTime.UtcNow.AddMinutes(ageMinutes):yyyy-MM-dd HH:mm:ss}\r\nQualifiedHostName;other-pc\r\nUserName;bob\r\n");

                var chamber = bench.Start();

                Bench.WaitFor(() => chamber.CommunicationMode == expected && (expected != Modes.Disabled || chamber.GetComment().Contains("Stop!")), expected + ", commented");
                var master = File.ReadAllText(bench.DeviceFile("127.0.0.1", "pac3000/SimpatiMaster"));
                if (expected == Modes.Disabled)
                {
                    Assert.Contains("Chamber already found by Simpati. Stop!", chamber.GetComment());
                    Assert.Contains("Hostname:other-pc", chamber.GetComment());
                    Assert.Contains("other-pc", master);
                }
                else
                {
                    Assert.DoesNotContain("other-pc", master);
                }
            }
        }
    }
}
