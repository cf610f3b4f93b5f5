/*
 * Checks the driver's helper classes directly, without Main. HmiSorter and TempCalc run against a
 * simulated device that the bench sets up and that a SimpacInteractions connection reaches.
 * CommandExceptionFactory is checked for its error texts, and SimPacCollection for how it reads
 * and rewrites an address list file. Values on the device are given as name=value strings and read
 * back with bench.Variable.
 */
using System;
using System.IO;
using System.Reflection;
using ObriRa.DALNOLOR.Lib.SimpacInteractions;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using Xunit;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>The rules that the driver rests on: HMI index packing, command errors, the address list.</summary>
    public class RuleTests
    {
        [Fact]
        public void HmiSorterPacksTheActiveEntriesToTheFront()
        {
            using (var bench = new Bench())
            {
                // CVs 2, 3 and 5 get statuses 2, 1 and 3. The sorter is expected to count 2 CVs
                // and to list them as 2, 5, 3; a position past those filled, such as 21, gives 0.
                bench.Device("127.0.0.1", "800-001", "HMI.CV[2].Status=16#00000002", "HMI.CV[3].Status=16#00000001", "HMI.CV[5].Status=16#00000003");
                var controller = new SimpacInteractions();
                controller.Connect("127.0.0.1", ConnectCommands.Rts);

                var sorter = new HmiSorter(controller, 20, 20, 80, 20, 30, 30, 40);

                Assert.Equal(2, sorter.GetNumCv());
                Assert.Equal(new[] { 2, 5, 3 }, new[] { sorter.GetCvIndex(1), sorter.GetCvIndex(2), sorter.GetCvIndex(3) });
                Assert.Equal(0, sorter.GetCvIndex(21));
                Assert.Equal(0, sorter.GetNumMv());
            }
        }

        [Fact]
        public void HmiSorterKeepsTheIdentityBeforeVersionTwo()
        {
            using (var bench = new Bench())
            {
                // With HMI.Version 1, no packing takes place: the count stays 0 and position 1
                // maps to index 1 even though CV 2 has a status.
                bench.Device("127.0.0.1", "800-001", "HMI.Version=1", "HMI.CV[2].Status=16#00000002");
                var controller = new SimpacInteractions();
                controller.Connect("127.0.0.1", ConnectCommands.Rts);

                var sorter = new HmiSorter(controller, 20, 20, 80, 20, 30, 30, 40);

                Assert.Equal(0, sorter.GetNumCv());
                Assert.Equal(1, sorter.GetCvIndex(1));
            }
        }

        [Fact]
        public void TempCalcRunsAfterAGapOfMoreThanAMinute()
        {
            using (var bench = new Bench())
            {
                bench.Device("127.0.0.1", "800-001", "HMI.LT.MV_Status[1]=1", "HMI.LT.MV_AV[1]=20");
                var controller = new SimpacInteractions();
                controller.Connect("127.0.0.1", ConnectCommands.Rts);
                var calc = new TempCalc(controller, 10);
                // The private _last field is moved 65 seconds back through reflection, so the next
                // call sees a gap of more than a minute.
                typeof(TempCalc).GetField("_last", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(calc, DateTime.Now.AddSeconds(-65));

                calc.RunTempCalc(false);

                Assert.Equal("2", bench.Variable("127.0.0.1", "HMI.LT.RefTemp"));
            }
        }

        [Theory]
        [InlineData("WRITE HMI.Prog.ProfileNo 3", "Auto start:Can't write device variable!")]
        [InlineData("read HMI.Prog.Status", "Auto start:Can't read device variable!")]
        [InlineData("RESET HMI.Prog", "Auto start:Can't execute device command!")]
        [InlineData("WRITE", "Auto start:Can't execute device command!")]
        public void CommandErrorsNameTheTopicAndTheCommand(string command, string message)
        {
            // The message is "topic:" followed by a text chosen by the command's verb. WRITE gives
            // the write text and read, in either case, gives the read text. RESET, or WRITE
            // without a variable, gives the execute text.
            Assert.Equal(message, new CommandExceptionFactory().CreateException(command, "Auto start").Message);
        }

        [Fact]
        public void AddressListIsReadChangedAndWrittenBack()
        {
            using (var bench = new Bench())
            {
                var file = bench.InitFile("simc3k.a01");
                // Of the three lines, the middle one is malformed; the third carries an extra
                // fifth field.
                File.WriteAllText(file, "10.0.0.1,2048,800-001,1\nbroken,line\n10.0.0.2,2048,800-002,2,extra.txt\n");
                var list = new SimPacCollection(file);

                // Only the two well-formed lines are counted.
                Assert.Equal(2, list.ReadAddressList(true));
                Assert.True(list.IsIpAddressExists("10.0.0.2"));
                Assert.Equal("10.0.0.2", list.GetIpAddress("800-002"));

                // Removing an entry rewrites the file without it, keeps the other line's extra
                // field, and leaves exactly one timestamped backup.
                Assert.True(list.RemoveEntryWithSerialNumber("800-001"));
                Assert.Equal(new[] { "10.0.0.2,2048,800-002,2,extra.txt" }, File.ReadAllLines(file));
                Assert.Single(Directory.GetFiles(Path.GetDirectoryName(file), "simc3k.a01_*.bak"));

                // Add appends the new chamber with an empty last field.
                Assert.True(list.Add(new SimpatiChamber("chamber-c", 2048, "800-003", 3)));
                Assert.Equal(new[] { "10.0.0.2,2048,800-002,2,extra.txt", "chamber-c,2048,800-003,3," }, File.ReadAllLines(file));
            }
        }
    }
}
