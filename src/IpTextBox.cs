using System;
using System.Linq;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Driver.C3K.Properties;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    /// <summary>
    /// Text box for an IPv4 address: it shows its tool tip, and rejects a part that is not a number
    /// from 0 to 255 (or a fifth part) by keeping the last accepted text.
    /// </summary>
    public class IpTextBox : TextBox
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private string _acceptedText = string.Empty;

        public string ToolTipText
        {
            get => _toolTip.GetToolTip(this);
            set => _toolTip.SetToolTip(this, value);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            var parts = Text.Split('.');
            if (parts.Length > 4 || parts.Any(p => p.Length > 0 && (!int.TryParse(p, out var part) || part < 0 || part > 255)))
            {
                Text = _acceptedText;
                SelectionStart = Text.Length;
                _toolTip.Show(Resources.MSG_MustBeBetween0and255, this, 0, Height, 3000);
                return;
            }
            _acceptedText = Text;
            base.OnTextChanged(e);
        }
    }
}
