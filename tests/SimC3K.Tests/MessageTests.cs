/*
 * Shows an operator message on an online chamber and checks that a box with the chamber's caption
 * and the message text opens and then closes on its own, while communication stays up.
 */
using System.Linq;
using Xunit;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>Operator messages: ShowMessage through MessageBoxAutoClosing.</summary>
    public class MessageTests
    {
        [Theory]
        [InlineData("00:0002:2000000#Transfer done")]
        [InlineData("00:0002:1000000#Transfer failed")]
        public void MessageBoxClosesItselfAfterItsSeconds(string message)
        {
            using (var bench = new Bench())
            {
                bench.Chamber(1, "127.0.0.1", "800-001");
                bench.Device("127.0.0.1", "800-001");
                var chamber = bench.StartOnline();

                Bench.Call(chamber, "ShowMessage", message);

                // Only the text after '#' appears in the box; both cases expect the box gone
                // within six seconds.
                var text = message.Substring(message.IndexOf('#') + 1);
                Bench.WaitFor(() => Bench.OpenMessageBoxes().Any(b => b.Caption == "SimC3K: 01-Chamber A" && b.Text == text), "box open", 5);
                Bench.WaitFor(() => Bench.OpenMessageBoxes().All(b => b.Text != text), "box closed by itself", 6);
                Assert.Equal(SimpatiChamber.CommunicationModes.SimpacComSuccessfully, chamber.CommunicationMode);
            }
        }
    }
}
