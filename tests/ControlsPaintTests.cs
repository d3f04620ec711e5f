/*
 * Renders the custom WinForms controls to bitmaps with Helpers.Render and checks their pixels:
 * rotated label text, hover colours, repainting a clipped strip, disabled text and the group box's
 * caption and line. Protected handlers such as OnMouseEnter and OnPaint are called by name through
 * Helpers.Call, so no form, mouse or message loop is needed. Colours are compared by their ARGB
 * value, and matching pixels are counted, either over the whole bitmap or inside a rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvvaVo.DbTools.Controls;
using Xunit;

namespace Tests
{
    public class ControlsPaintTests
    {
        [Fact]
        public void CustomLabelTakesOnlyRightAnglesAndPaintsRotatedTextInside()
        {
            CustomLabel label = new CustomLabel();
            label.Text = "Rotated";
            // The label is 30 px wide and 100 px high, so text that runs along its height spans
            // far more rows than the width allows.
            label.SetBounds(0, 0, 30, 100);
            label.Angle = 45;
            // Setting 45 leaves Angle at its starting 0, so the setter keeps only some angles; 90
            // and 270 must be kept as given.
            Assert.Equal(0, label.Angle);
            foreach (int angle in new[] { 90, 270 })
            {
                label.Angle = angle;
                Assert.Equal(angle, label.Angle);
                Bitmap bitmap = Helpers.Render(label);
                // the text is inside the label and runs along its height
                int top = 100, bottom = 0;
                for (int y = 0; y < 100; y++)
                    if (Helpers.Count(bitmap, new Rectangle(0, y, 30, 1), Helpers.Dark) > 0)
                    {
                        top = Math.Min(top, y);
                        bottom = y;
                    }
                // More than 30 rows between the first and last dark row can only come from text
                // laid along the 100 px height, since the label is just 30 px wide.
                Assert.True(bottom - top > 30, angle + ": " + top + ".." + bottom);
            }
        }

        [Fact]
        public void RoundedButtonAndPanelChangeColoursOnHoverAndBack()
        {
            // ToArgb is compared because Color equality also weighs whether a colour is named, and
            // a colour read back by GetPixel never matches the named LightYellow.
            Func<Color, bool> yellow = c => c.ToArgb() == Color.LightYellow.ToArgb();
            RoundedButton button = new RoundedButton();
            button.SetBounds(0, 0, 100, 26);
            RoundedPanel panel = new RoundedPanel();
            panel.SetBounds(0, 0, 200, 60);
            foreach (Control control in new Control[] { button, panel })
            {
                // Each control must start with no yellow, show more than 100 yellow pixels after
                // OnMouseEnter and show none again after OnMouseLeave.
                Assert.Equal(0, Helpers.Count(Helpers.Render(control), yellow));
                Helpers.Call(control, "OnMouseEnter", EventArgs.Empty);
                Assert.True(Helpers.Count(Helpers.Render(control), yellow) > 100);
                Helpers.Call(control, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(0, Helpers.Count(Helpers.Render(control), yellow));
            }
        }

        [Fact]
        public void RoundedPanelPaintsAStripAsPartOfTheWholePanel()
        {
            RoundedPanel panel = new RoundedPanel();
            panel.SetBounds(0, 0, 200, 60);
            Bitmap whole = Helpers.Render(panel);
            // The clone keeps every pixel of the full render, so only the clipped 40 px column
            // from x 80 to 119 is painted a second time.
            Bitmap strip = (Bitmap)whole.Clone();
            Rectangle area = new Rectangle(80, 0, 40, 60);
            using (Graphics g = Graphics.FromImage(strip))
            {
                g.SetClip(area);
                // OnPaint gets the strip as its clip rectangle, as a partial invalidation would
                // pass it; inside that strip the result must match the whole-panel render pixel
                // for pixel.
                Helpers.Call(panel, "OnPaint", new PaintEventArgs(g, area));
            }
            Assert.Equal(0, CountDifferences(whole, strip, area));
        }

        /// <summary>
        /// Counts the positions in area where the two bitmaps differ. area must lie inside both
        /// bitmaps, because GetPixel throws on coordinates outside them.
        /// </summary>
        static int CountDifferences(Bitmap a, Bitmap b, Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        count++;
            return count;
        }

        [Fact]
        public void DisabledRoundedButtonDrawsGreyText()
        {
            Func<Color, bool> grey = c => c.ToArgb() == SystemColors.GrayText.ToArgb();
            RoundedButton button = new RoundedButton();
            button.Text = "Refresh";
            button.SetBounds(0, 0, 100, 26);
            // GrayText must be absent while the button is enabled and appear once it is disabled.
            Assert.Equal(0, Helpers.Count(Helpers.Render(button), grey));
            button.Enabled = false;
            Assert.True(Helpers.Count(Helpers.Render(button), grey) > 0);
        }

        [Fact]
        public void LinedGroupBoxDrawsItsCaptionAndTheLineAfterIt()
        {
            LinedGroupBox box = new LinedGroupBox();
            box.Text = "Caption";
            box.SetBounds(0, 0, 300, 40);
            Bitmap bitmap = Helpers.Render(box);
            // The caption's colour must appear in the top-left 40x20 corner.
            Assert.True(Helpers.Count(bitmap, new Rectangle(0, 0, 40, 20), c => c.ToArgb() == box.TextColor.ToArgb()) > 0);
            // More than 90 line-coloured pixels in the right-hand 100x20 band means the line runs
            // on well past the caption.
            Assert.True(Helpers.Count(bitmap, new Rectangle(200, 0, 100, 20), c => c.ToArgb() == box.LineColor.ToArgb()) > 90);
        }
    }
}
