// Stand-in for Simpati's header panel control (ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel): a panel
// that paints its colour gradient, its headline and, where one is set, the logo on its right.
using System.Drawing;
using System.Windows.Forms;

namespace ObriRa.DALNOLOR.Simpati.Lib.HeaderPanel
{
    /// <summary>The directions of System.Drawing.Drawing2D.LinearGradientMode, in its order.</summary>
    public enum LinearGradientMode
    {
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal
    }

    public class DalnolorHeaderPanel : Panel
    {
        public DalnolorHeaderPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public Color GradientColor1 { get; set; } = SystemColors.Control;

        public Color GradientColor2 { get; set; } = SystemColors.Window;

        public LinearGradientMode GradientMode { get; set; }

        public string HeadLine { get; set; } = string.Empty;

        public Font HeadLineFont { get; set; } = SystemFonts.CaptionFont;

        public float HeadLineFontSize { get; set; } = 18F;

        public Image LogoRight { get; set; }

        public ImageLayout LogoRightLayout { get; set; } = ImageLayout.Zoom;

        public bool LogoRightVisible { get; set; } = true;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0) return;

            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle, GradientColor1, GradientColor2,
                       (System.Drawing.Drawing2D.LinearGradientMode)GradientMode))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }

            var textArea = ClientRectangle;
            if (LogoRight != null && LogoRightVisible)
            {
                var logoWidth = ClientRectangle.Height * LogoRight.Width / LogoRight.Height;
                var logoArea = new Rectangle(ClientRectangle.Right - logoWidth, 0, logoWidth, ClientRectangle.Height);
                e.Graphics.DrawImage(LogoRight, logoArea);
                textArea.Width -= logoWidth;
            }

            using (var font = new Font(HeadLineFont.FontFamily, HeadLineFontSize))
            {
                TextRenderer.DrawText(e.Graphics, HeadLine, font, textArea, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
