/*
 * Runs Main with command-line arguments and checks its return code together with the message box
 * it shows. Bench.Answer is set up before the run is awaited, so the box is answered and its text
 * is captured. That text starts with the box kind and a bar. Scan arguments are joined by #:
 * chamber number, host, port and flags, optionally followed by a name and two folders. A
 * successful scan writes a line to the address list and sets the chamber's values; a failure or a
 * declined clash leaves both untouched.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>The start's options and the scan from the command line, through Main.</summary>
    public class ProgramTests
    {
        [Fact]
        public async Task QuestionMarkShowsThePossibleArguments()
        {
            using (new Bench())
            {
                var box = Bench.Answer("Possible arguments are");

                // "-?" makes Main return -1 after the information box.
                Assert.Equal(-1, await Bench.RunMain("-?"));
                Assert.StartsWith("Information|", await box);
            }
        }

        [Fact]
        public async Task ScanListOfTheWrongLengthShowsTheErrorBox()
        {
            using (new Bench())
            {
                var box = Bench.Answer("SimC3K can't start!");

                // Only the number and host are given, so the list is too short; Main returns -1
                // with an Error box.
                Assert.Equal(-1, await Bench.RunMain("#1#127.0.0.1"));
                Assert.StartsWith("Error|", await box);
            }
        }

        /// <summary>
        /// The error box follows Application.Exit here; under Mono that makes the box return at
        /// once, so only the exit code is seen (-1 reads back as 255 on Linux).
        /// </summary>
        [Fact]
        public void ScanListWithABadNumberEndsWithMinusOne()
        {
            using (new Bench())
            {
                using (var program = Bench.RunProgram("#one#127.0.0.1#2048#O=FALSE"))
                {
                    Assert.True(program.WaitForExit(60000));
                    // Masking to the low byte lets both -1 and 255 pass as the same code.
                    Assert.Equal(255, program.ExitCode & 0xFF);
                }
            }
        }

        [Fact]
        public async Task ScanAddsTheChamber()
        {
            using (var bench = new Bench())
            {
                bench.InstallWriter();
                bench.Device("chamber-b", "800-002", "HMI.CV_NumAct=2");
                var box = Bench.Answer("Simpac controller found");

                // With the chamber number 2, the list line and the values below all land under
                // index 2.
                Assert.Equal(0, await Bench.RunMain("#2#chamber-b#2048#O=FALSE"));
                Assert.Equal("Information|Simpac controller foundCombinationchamber-b", await box);
                // A list line holds host, port, serial and index, then an empty last field.
                Assert.Equal(new[] { "chamber-b,2048,800-002,2," }, File.ReadAllLines(bench.InitFile("simc3k.a01")));
                Assert.Equal("44444", bench.Value(2, "Type"));
                // This matches the HMI.CV_NumAct value the device was given.
                Assert.Equal("2", bench.Value(2, "NumControllers"));
                Assert.Equal("2048", bench.Value(2, "TCPIP_Port[0]"));

                bench.Device("chamber-c", "800-003");
                box = Bench.Answer("Simpac controller found");
                // In the verbatim string, the fields after the flags are a name and two folders;
                // the first folder is checked as ArchivePath.
                Assert.Equal(0, await Bench.RunMain(@"#3#chamber-c#2048#O=FALSE#Lab C#\\lab\measure\#\\lab\programs\"));
                await box;
                // The leading backslashes stay; Mono's argument parsing makes the two of them one.
                Assert.Matches(@"^\\{1,2}lab\\measure\\$", bench.Value(3, "ArchivePath"));
            }
        }

        [Fact]
        public async Task ScanOfAHostWithoutControllerChangesNothing()
        {
            using (var bench = new Bench())
            {
                bench.InstallWriter();
                var box = Bench.Answer("no Simpacs found");

                // A host without a controller gives -1, and neither the address list nor the
                // chamber file is created.
                Assert.Equal(-1, await Bench.RunMain("#3#nowhere#2048#O=FALSE"));
                Assert.StartsWith("Error|", await box);
                Assert.False(File.Exists(bench.InitFile("simc3k.a01")));
                Assert.False(File.Exists(bench.InitFile("simpati.c03")));
            }
        }

        /// <summary>
        /// Each row is an existing entry that clashes with the scan of chamber 2 on chamber-b. The
        /// first clashes on host (with O=TRUE), the second on serial 800-002, the third on index 2.
        /// Answering No must leave the list as it was, write no simpati.c02, and make Main return
        /// -102.
        /// </summary>
        [Theory]
        [InlineData("chamber-b,2048,800-777,5", "O=TRUE", "is already in useCombinationchamber-b")]
        [InlineData("10.0.0.9,2048,800-002,5", "O=FALSE", "is already used by another chamber.Combination800-002")]
        [InlineData("10.0.0.9,2048,800-777,2", "O=FALSE", "Chamber index already used in SimpatiCombination02")]
        public async Task ClashAnsweredNoChangesNothing(string entry, string flags, string question)
        {
            using (var bench = new Bench())
            {
                bench.InstallWriter();
                bench.Device("chamber-b", "800-002");
                File.WriteAllText(bench.InitFile("simc3k.a01"), entry + "\n");
                var box = Bench.Answer(question, DialogResult.No);

                Assert.Equal(-102, await Bench.RunMain("#2#chamber-b#2048#" + flags));
                Assert.StartsWith("Question|", await box);
                Assert.Equal(new[] { entry }, File.ReadAllLines(bench.InitFile("simc3k.a01")));
                Assert.False(File.Exists(bench.InitFile("simpati.c02")));
            }
        }
    }
}
