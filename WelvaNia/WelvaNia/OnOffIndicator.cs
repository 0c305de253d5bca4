/*
 * Draws a square panel as a shaded disc whose edge colour shows a three-way state: red for Off,
 * green for On, gray for Indeterminate. Setting State stores the value and invalidates the panel,
 * so OnPaint redraws with the new colour. A new indicator starts Indeterminate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WelvaNia
{
    public enum OnOffState
    {
        Off=0,
        On=1,
        Indeterminate=2
    }

    public class OnOffIndicator : Panel
    {
        private OnOffState state = OnOffState.Indeterminate;

        public OnOffIndicator(int squareSize, Int32 x, Int32 y)
        {
            // UserPaint together with AllPaintingInWmPaint has the panel drawn only through
            // OnPaint, with no separate background erase.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.UpdateStyles();
            this.Location = new Point(x, y);
            this.Size = new Size(squareSize, squareSize);
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            Graphics graphics = args.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle bounds = this.ClientRectangle;
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(bounds);
            PathGradientBrush brush = new PathGradientBrush(path);

            // The white highlight sits at a third of the summed edges, up and left of the centre;
            // for a 30-pixel square this gives (10,10), not (15,15), and integer division drops
            // fractions.
            brush.CenterPoint = new PointF((bounds.Left + bounds.Right) / 3, (bounds.Top + bounds.Bottom) / 3);
            brush.CenterColor = Color.White;

            brush.SurroundColors =
                (state== OnOffState.Off) ? new Color[] { Color.Red } :
                (state== OnOffState.On) ? new Color[] { Color.Green } :
                new Color[] { Color.Gray };

            graphics.FillRectangle(brush, bounds);
            brush.Dispose();
            path.Dispose();
        }

        public OnOffState State
        {
            get { return state; }
            set { state = value; this.Invalidate(); }
        }
    }

}
