/*
 * Drives the monitoring window from start to exit. Each test fills a bench with chamber and device
 * entries, starts Main or the program, and finds the open FormSimC3K. It then reaches the form's
 * private controls through Bench.Field and polls the grid until the chamber row reaches the state
 * it expects. Reads go through Bench.OnWindow, and actions go through Invoke or BeginInvoke, so
 * both run on the window's thread. The exit code is checked last, once the window has been closed.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Modes = ObriRa.DALNOLOR.Simpati.Driver.C3K.SimpatiChamber.CommunicationModes;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>The monitoring window, started through Main.</summary>
    public class MonitorWindowTests
    {
        /// <summary>
        /// Reads one cell on the window's thread. It returns null while the grid has too few rows,
        /// so WaitFor can poll before the first row exists; Convert.ToString turns a null cell
        /// value into an empty string.
        /// </summary>
        private static string Cell(DataGridView grid, int row, int column) =>
            Bench.OnWindow(grid, () => grid.Rows.Count > row ? Convert.ToString(grid.Rows[row].Cells[column].Value) : null);

        [Fact]
        public async Task WindowShowsTheChambersAndEndsWithSimpati()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                // The list is renamed so the chamber can only be found through the
                // -AddressList#other.a01 argument below, not through the default file name.
                File.Move(bench.InitFile("simc3k.a01"), bench.InitFile("other.a01"));
                // Removing the file first means the later File.Exists check proves that this run
                // wrote it.
                File.Delete("bias.txt");

                var exit = Bench.RunMain("-AddressList#other.a01", "-IS", "-INPM");
                var form = Bench.OpenForm<FormSimC3K>();
                var grid = (DataGridView)Bench.Field(form, "gvChambers");
                // The wait also requires column 6 to differ from "---", so the checks on columns 1
                // to 6 below read a filled row rather than racing its first update.
                Bench.WaitFor(() => Cell(grid, 0, 0) == "Active" && Cell(grid, 0, 6) != "---", "row active with its CPU load", 30);

                // The expected title text runs together: the address list name comes first,
                // followed by the option texts.
                Assert.EndsWith("other.a01OnIgnore serial/Ignore number of profiles and messagesTo", Bench.OnWindow(form, () => form.Text));
                Assert.Equal(new[] { "1", "Chamber A", "800-001", "127.0.0.1", "2048", "12.5" },
                    new[] { 1, 2, 3, 4, 5, 6 }.Select(c => Cell(grid, 0, c)));
                Assert.StartsWith("- RF Communication started", Cell(grid, 0, 7));
                Assert.Equal("40", Cell(grid, 0, 10));
                Assert.Equal(Color.Green, Bench.OnWindow(grid, () => grid.Rows[0].DefaultCellStyle.ForeColor));
                Assert.True(Bench.OnWindow(form, () => ((ToolStripMenuItem)Bench.Field(form, "tsmiClose")).Enabled));
                Assert.True(File.Exists("bias.txt"));

                // After Close, the form is hidden but the exit task stays pending until the
                // installation file below is written.
                form.Invoke((Action)form.Close);
                Assert.False(Bench.OnWindow(form, () => form.Visible));

                // This is written only after the window is gone; the awaited exit code must then
                // be 1.
                File.WriteAllText(bench.InitFile("installation"), "AllPass=36863\nExitMode=2\n");
                Assert.Equal(1, await exit);
            }
        }

        [Fact]
        public void WindowWithoutChambersEndsAfterFiveSeconds()
        {
            using (var bench = new Bench())
            {
                // An empty address list gives the program no chambers to show.
                File.WriteAllText(bench.InitFile("simc3k.a01"), string.Empty);
                // A tray on the display, so that the window's icon docks in it and its exit must remove it.
                var tray = Process.Start(new ProcessStartInfo("trayer") { UseShellExecute = false });
                // Gives the tray process a second to come up before the program starts.
                Thread.Sleep(1000);
                // The stopwatch covers the whole run, so the check below proves the program stayed
                // open for at least five seconds.
                var watch = Stopwatch.StartNew();
                try
                {
                    using (var program = Bench.RunProgram(string.Empty))
                    {
                        Assert.True(program.WaitForExit(60000));
                        Assert.Equal(1, program.ExitCode);
                    }
                    Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(5));
                }
                finally
                {
                    // Killing the tray in finally stops it from outliving the test when an
                    // assertion fails.
                    tray.Kill();
                    tray.WaitForExit();
                }
            }
        }

        [Fact]
        public async Task DoubleClickDisablesAndEnablesAndTheTrayCloses()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                var exit = Bench.RunMain();
                var form = Bench.OpenForm<FormSimC3K>();
                var grid = (DataGridView)Bench.Field(form, "gvChambers");
                Bench.WaitFor(() => Cell(grid, 0, 0) == "Active", "row active", 30);
                // The chamber object is taken from the form's private list, so its mode and
                // ExitDone are checked directly rather than through the grid.
                var chamber = ((SimPacCollection)Bench.Field(form, "_chamberList")).GetSimpatiChamber(0);

                // The double click lands five pixels inside cell (0, 0). It is posted with
                // BeginInvoke because the handler shows a question box, which Bench.Answer then
                // answers.
                void DoubleClickFirstColumn()
                {
                    form.BeginInvoke((Action)(() =>
                    {
                        var cell = grid.GetCellDisplayRectangle(0, 0, false);
                        Bench.Call(form, "GvChambers_MouseDoubleClick", grid, new MouseEventArgs(MouseButtons.Left, 2, cell.X + 5, cell.Y + 5, 0));
                    }));
                }

                DoubleClickFirstColumn();
                await Bench.Answer("disable the communication", DialogResult.Yes);
                Bench.WaitFor(() => chamber.CommunicationMode == Modes.Disabled, "disabled");
                // Disabling is expected to remove the device's SimpatiMaster file and to set the
                // version variable to "0".
                Assert.False(File.Exists(bench.DeviceFile("127.0.0.1", "pac3000/SimpatiMaster")));
                Assert.Equal("0", bench.Variable("127.0.0.1", "HMI.ChbInfo.SimC3KVer"));
                Bench.WaitFor(() => Cell(grid, 0, 0) == "Disabled", "row disabled", 30);

                DoubleClickFirstColumn();
                await Bench.Answer("enable the communication", DialogResult.Yes);
                Bench.WaitFor(() => chamber.CommunicationMode == Modes.SimpacComSuccessfully, "enabled and online");

                form.Invoke((Action)(() => ((ToolStripMenuItem)Bench.Field(form, "tsmiHide")).PerformClick()));
                Assert.False(Bench.OnWindow(form, () => form.Visible));
                form.Invoke((Action)(() => ((ToolStripMenuItem)Bench.Field(form, "tsmiShow")).PerformClick()));
                Assert.True(Bench.OnWindow(form, () => form.Visible));

                // BeginInvoke again, because Close asks for confirmation; once it is answered Yes,
                // Main returns 1 and the chamber reports ExitDone.
                form.BeginInvoke((Action)(() => ((ToolStripMenuItem)Bench.Field(form, "tsmiClose")).PerformClick()));
                await Bench.Answer("Do you really want to stop it?", DialogResult.Yes);
                Assert.Equal(1, await exit);
                Assert.True(chamber.ExitDone);
            }
        }
    }
}
