/*
 * Opens FormSimSetupC3K on the bench through Bench.Show and works its private controls by name.
 * Control changes are made inside Invoke so they run on the window's thread. Search clicks
 * btnSearch with BeginInvoke, because the click leads to a message box that Bench.Answer,
 * registered first, must answer. Every test closes the form in finally, so a failed assertion does
 * not leave it open. The boxes' texts show which input check refused the search, and, for a
 * successful scan, what was written to the address list and the chamber file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Setup;
using Xunit;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>The setup window and its Search, which runs the scan.</summary>
    public class SetupWindowTests
    {
        /// <summary>
        /// Fetches a private field of the form by name and casts it to the control type.
        /// </summary>
        private static T Control<T>(Form form, string name) => (T)Bench.Field(form, name);

        private static void Set(Form form, Action change) => form.Invoke(change);

        /// <summary>
        /// The answer is registered before the click is posted, so the box is caught however
        /// quickly it appears. The returned task yields the box's kind and text.
        /// </summary>
        private static Task<string> Search(Form form, string expectedBox, DialogResult answer = DialogResult.OK)
        {
            var box = Bench.Answer(expectedBox, answer);
            form.BeginInvoke((Action)(() => Control<Button>(form, "btnSearch").PerformClick()));
            return box;
        }

        [Fact]
        public void WindowShowsSlotsLicencesAndFolders()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(3, "127.0.0.1", "800-001");

                var form = Bench.Show(() => new FormSimSetupC3K("simc3k.a01", true));
                try
                {
                    var slots = Bench.OnWindow(form, () => Control<ComboBox>(form, "cbxNumber").Items.Cast<string>().ToArray());
                    // There are 99 slots, shown as two-digit numbers. Slot 03 carries a star
                    // because the bench put a chamber there.
                    Assert.Equal(99, slots.Length);
                    Assert.Equal(new[] { "01", "02", "03*", "04" }, slots.Take(4));
                    Assert.Equal("0", Bench.OnWindow(form, () => Control<Label>(form, "lblLicencesPurchasedD").Text));
                    Assert.Equal("0", Bench.OnWindow(form, () => Control<Label>(form, "lblLicencesFreeD").Text));
                    // The folders default to MEASURE and SIMPROG under the bench's home, with a
                    // trailing backslash.
                    Assert.Equal(bench.Home + @"\MEASURE\", Bench.OnWindow(form, () => Control<TextBox>(form, "tbxMeasuredData").Text));
                    Assert.Equal(bench.Home + @"\SIMPROG\", Bench.OnWindow(form, () => Control<TextBox>(form, "tbxProgramData").Text));
                    Assert.Equal("2048", Bench.OnWindow(form, () => Control<MaskedTextBox>(form, "tbxPort").Text));
                    Assert.True(Bench.OnWindow(form, () => Control<CheckBox>(form, "cbxOverwriteChamberConfiguration").Checked));
                }
                finally
                {
                    form.Invoke((Action)form.Close);
                }
            }
        }

        [Fact]
        public async Task SearchChecksItsInputs()
        {
            using (var bench = new Bench())
            {
                bench.Chamber(3, "127.0.0.1", "800-001");
                var form = Bench.Show(() => new FormSimSetupC3K("simc3k.a01", false));
                try
                {
                    var slots = Control<ComboBox>(form, "cbxNumber");
                    var ip = Control<IpTextBox>(form, "mtbIpAddress");

                    // Index 1 is slot 02, for which the search reports no licence.
                    Set(form, () => slots.SelectedIndex = 1);
                    Assert.StartsWith("Error|No Licence(s)", await Search(form, "No Licence(s)"));

                    // Index 2 is slot 03. The port 20 is refused.
                    Set(form, () => { slots.SelectedIndex = 2; Control<MaskedTextBox>(form, "tbxPort").Text = "20"; });
                    Assert.StartsWith("Error|Please enter a valid port", await Search(form, "valid port"));

                    // A folder that does not exist under the home is refused.
                    Set(form, () => { Control<MaskedTextBox>(form, "tbxPort").Text = "2048"; Control<TextBox>(form, "tbxMeasuredData").Text = bench.Home + @"\NONE\"; });
                    Assert.StartsWith("Error|Measured data path", await Search(form, "Measured data path"));

                    Set(form, () => { Control<TextBox>(form, "tbxMeasuredData").Text = bench.Home + @"\MEASURE\"; ip.Text = "10.0.0."; ip.Text = "10.0.0.300"; });
                    Assert.Equal("10.0.0.", Bench.OnWindow(form, () => ip.Text));
                    Assert.StartsWith("Error|Please enter at least one valid IP address", await Search(form, "valid IP address"));

                    // Switching to host names with no host entered gives its own error.
                    Set(form, () => Control<RadioButton>(form, "rbTcpIpHostName").Checked = true);
                    Assert.StartsWith("Error|No hostname", await Search(form, "No hostname"));
                }
                finally
                {
                    form.Invoke((Action)form.Close);
                }
            }
        }

        [Fact]
        public async Task SearchRunsTheScanOnTheSlot()
        {
            using (var bench = new Bench())
            {
                bench.InstallWriter();
                bench.Chamber(3, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                var form = Bench.Show(() => new FormSimSetupC3K("simc3k.a01", true));
                try
                {
                    Set(form, () => { Control<ComboBox>(form, "cbxNumber").SelectedIndex = 2; Control<IpTextBox>(form, "mtbIpAddress").Text = "127.0.0.1"; });

                    var ipQuestion = Search(form, "is already in useCombination127.0.0.1", DialogResult.Yes);
                    Assert.StartsWith("Question|", await ipQuestion);
                    Assert.StartsWith("Question|", await Bench.Answer("Do you want to overwrite it?", DialogResult.Yes));
                    Assert.StartsWith("Information|Simpac controller found", await Bench.Answer("Simpac controller found"));

                    // btnSearch becomes enabled again once the scan has ended, so the file checks
                    // wait for that.
                    Bench.WaitFor(() => Bench.OnWindow(form, () => Control<Button>(form, "btnSearch").Enabled), "scan ended");
                    Assert.Equal(new[] { "127.0.0.1,2048,800-001,3," }, File.ReadAllLines(bench.InitFile("simc3k.a01")));
                    // Overwriting the chamber file leaves exactly one timestamped backup of
                    // simpati.c03.
                    Assert.Single(Directory.GetFiles(Path.Combine(bench.Home, "INIT"), "simpati.c03_*.bak"));
                    Assert.Equal("Chamber A", bench.Value(3, "LName"));
                    Assert.Equal(bench.Home + @"\MEASURE\", bench.Value(3, "ArchivePath"));
                    // The slot stays selected and still shows its star.
                    Assert.Equal("03*", Bench.OnWindow(form, () => Control<ComboBox>(form, "cbxNumber").Text));
                }
                finally
                {
                    form.Invoke((Action)form.Close);
                }
            }
        }
    }
}
