/*
 * Tests the custom Windows Forms controls and ControlHelper's key filters: range checking as text
 * is typed, digit, mobile-number and password filters, header and tab drawing, windowless
 * anchoring, and image buttons. Drawing tests render into an in-memory Bitmap and judge the result
 * by counting dark pixels with DarkPixels. KeyBox exposes the protected OnKeyPress, so the filters
 * can be driven without showing a window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.Controls;
using Melrovik.Client.Controls.TreeList;
using Melrovik.Client.Utils;
using Melrovik.Client.WndlessControls;
using Melrovik.Client.XControls;
using Xunit;

namespace HouseClient.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// TextBox subclass that raises OnKeyPress directly and returns the args, so a test can
        /// read Handled and KeyChar after the filter's handlers have run.
        /// </summary>
        class KeyBox : TextBox
        {
            public KeyPressEventArgs Press(char ch)
            {
                var e = new KeyPressEventArgs(ch);
                OnKeyPress(e);
                return e;
            }
        }

        [Fact]
        public void XNumericUpDownChecksTheRangeAsTyped()
        {
            using (var box = new XNumericUpDown { Minimum = 0, Maximum = 100 })
            {
                int outOfRange = 0;
                box.OnValueOutOfRange += (s, e) => outOfRange++;
                // 150 is above Maximum 100, so it raises one out-of-range event and Value stays 0.
                box.Text = "150";
                Assert.Equal(1, outOfRange);
                Assert.Equal(0m, box.Value);
                box.Text = "42";
                Assert.Equal(42m, box.Value);
                // A lone minus sign does not raise the event, as the count stays 1.
                box.Text = "-";
                Assert.Equal(1, outOfRange);
            }
        }

        [Fact]
        public void DigitOnlyFilterDropsOtherCharsAndWidensFullWidthDigits()
        {
            using (var box = new KeyBox())
            {
                ControlHelper.SetAcceptDigitOnly(box);
                Assert.False(box.Press('7').Handled);
                Assert.True(box.Press('a').Handled);
                // The full-width digit is rewritten to the ASCII '5' and not dropped.
                Assert.Equal('5', box.Press('\uFF15').KeyChar);
                // The filter also acts on Text set in code, dropping the letters from "12ab3".
                box.Text = "12ab3";
                Assert.Equal("123", box.Text);
            }
        }

        [Fact]
        public void MobileAndPasswordFiltersKeepOnlyTheirChars()
        {
            using (var mobile = new KeyBox())
            using (var password = new KeyBox())
            {
                ControlHelper.SetAcceptMobileNoOnly(mobile);
                // Letters and spaces are removed, leaving the 11 digits.
                mobile.Text = "138x0013 8000";
                Assert.Equal("13800138000", mobile.Text);
                Assert.True(mobile.Press('x').Handled);

                ControlHelper.SetAcceptPasswordChar(password);
                // Space is refused while '#' passes.
                Assert.True(password.Press(' ').Handled);
                Assert.False(password.Press('#').Handled);
                // "abc12" is rejected and "abc!1234" accepted.
                Assert.False(ControlHelper.IsValidPassword("abc12"));
                Assert.True(ControlHelper.IsValidPassword("abc!1234"));
            }
        }

        /// <summary>
        /// Counts the pixels in r whose brightness is below 0.3; r's Right and Bottom edges are
        /// excluded.
        /// </summary>
        static int DarkPixels(Bitmap bitmap, Rectangle r)
        {
            int dark = 0;
            for (int x = r.Left; x < r.Right; x++)
                for (int y = r.Top; y < r.Bottom; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f) dark++;
            return dark;
        }

        [Fact]
        public void ColumnHeaderShowsItsCaptionWithoutVisualStyles()
        {
            using (var bitmap = new Bitmap(120, 24))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // Passing false draws without visual styles; more than 10 dark pixels in the inner
                // area shows that the caption was drawn.
                new ColumnHeaderPainter().DrawHeader(g, new Rectangle(0, 0, 120, 24), new TreeListColumn("name", "Name"), new TextFormatting(), false);
                Assert.True(DarkPixels(bitmap, new Rectangle(3, 3, 110, 18)) > 10);
            }
        }

        [Fact]
        public void DefaultDrawerDrawsNoScrollButtonOffTheTop()
        {
            using (var bitmap = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(bitmap))
            using (var tab = new XTabControl { Size = new Size(200, 100), Alignment = TabAlignment.Bottom, ScrollImageButton = new Bitmap(20, 10) })
            {
                tab.TabPages.Add(new XTabPage("a"));
                new DefaultDrawer().DrawScrollButton(g, tab);
                // With bottom alignment the scroll button's rectangle stays Empty, so no button is
                // drawn off the top.
                Assert.Equal(Rectangle.Empty, tab.ScrollRectA);
            }
        }

        [Fact]
        public void MsnStyleDrawerOverflowsWithoutAScrollImage()
        {
            using (var bitmap = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(bitmap))
            using (var tab = new XTabControl { Size = new Size(200, 100), Alignment = TabAlignment.Left })
            {
                // Six left-aligned tabs do not fit in a height of 100 without a scroll image, so
                // the sixth gets an Empty rectangle.
                for (int i = 0; i < 6; i++) tab.TabPages.Add(new XTabPage("p" + i));
                new MsnStyleDrawer().DrawTabs(g, tab);
                Assert.Equal(Rectangle.Empty, tab.TabPages[5].TabRectangle);
            }
        }

        [Fact]
        public void MsnStyleDrawerLeavesOutATabHiddenAfterLayout()
        {
            using (var bitmap = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(bitmap))
            using (var tab = new XTabControl { Size = new Size(200, 100) })
            {
                tab.TabPages.Add(new XTabPage("a"));
                // A new 24-bit bitmap is black, so drawing this image would leave dark pixels.
                tab.TabPages.Add(new XTabPage("b") { Image = new Bitmap(8, 8, System.Drawing.Imaging.PixelFormat.Format24bppRgb) });
                new MsnStyleDrawer().DrawTabs(g, tab);
                tab.TabPages[1].Hided = true;
                g.Clear(Color.White);
                // Redrawn after clearing with the second tab hidden, the checked area must hold no
                // dark pixel, so the hidden tab and its image were left out.
                new MsnStyleDrawer().DrawTabs(g, tab);
                Assert.Equal(0, DarkPixels(bitmap, new Rectangle(30, 24, 20, 19)));
            }
        }

        [Fact]
        public void CentredWndlessControlFollowsOneStepResizes()
        {
            using (var owner = new Panel { Size = new Size(100, 100) })
            {
                // The child is centred, occupying 40 to 60 in a 100-pixel owner, and has no
                // anchor.
                var child = new WndlessControl { Bounds = new Rectangle(40, 40, 20, 20), Anchor = AnchorStyles.None };
                new WndlessControlCollection(owner).Add(child);
                // Grows the owner in ten one-pixel steps to 110: the centre moves from 50 to 55,
                // so the location must be 45, with no rounding lost along the way.
                for (int size = 101; size <= 110; size++) owner.Size = new Size(size, size);
                Assert.Equal(new Point(45, 45), child.Bounds.Location);
            }
        }

        [Fact]
        public void ImageButtonShowsABackgroundImageSetAfterCreation()
        {
            using (var button = new XImageButton())
            using (var image = new Bitmap(8, 8))
            {
                button.BackgroundImage = image;
                // An image set as BackgroundImage after the button exists becomes its Image.
                Assert.Same(image, button.Image);
            }
        }
    }
}
