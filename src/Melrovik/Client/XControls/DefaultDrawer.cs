/*
 * Paints an XTabControl with a row of tabs across its top. DrawTabs gives every page a
 * TabRectangle sized from its image and measured text, then paints the backgrounds, images, text
 * and divider lines. DrawBorder frames the page area and leaves a gap under the selected tab.
 * DrawScrollButton places a two-half scroll image at the right end of the tab row and stores the
 * halves in ScrollRectA and ScrollRectB. Stored tab rectangles are unshifted, and CurrentOffSet
 * moves them along x only when they are painted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// Default drawer
    /// </summary>
    public class DefaultDrawer:IXTabDrawer
    {
        #region IXTabDrawer 成员

        /// <summary>
        /// Draws the frame around the page area in BorderColor. With no tab strip (TabRectangle
        /// empty) the frame is a closed rectangle. Otherwise it is an open polyline that skips the
        /// stretch under the selected tab, so that tab looks joined to the page.
        /// </summary>
        public void DrawBorder(System.Drawing.Graphics g, XTabControl xTab)
        {
            //画边框
            if (xTab.TabRectangle == Rectangle.Empty)
            {
                //未画页签
                using (System.Drawing.SolidBrush solidBrushBorder = new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(solidBrushBorder, xTab.BorderWidth))
                    {
                        // The right edge sits 2 × BorderWidth in from the client width and the
                        // bottom edge sits one BorderWidth up. For example, a 200×100 client with
                        // border 1 gives a 198×99 rectangle at the client origin.
                        g.DrawRectangle(borderPen, xTab.ClientRectangle.X, xTab.ClientRectangle.Y, xTab.ClientRectangle.Width - 2 * xTab.BorderWidth, xTab.ClientRectangle.Height - xTab.BorderWidth);
                    }
                }
            }
            else
            {
                int iX = xTab.ClientRectangle.X;                //背景x坐标
                int iY = xTab.ClientRectangle.Y;                //背景y坐标
                int iWidth = xTab.ClientRectangle.Width;	    //背景宽度
                int iHeight = xTab.ClientRectangle.Height;      //背景高度
                int iTabHeight = xTab.TabHeight;                //标签高度
                int iBorderWidth = xTab.BorderWidth;            //边框宽度
                // DrawTabs assigns the selected page's TabRectangle, so the gap follows the layout
                // from the latest DrawTabs pass. SelectedIndex must address an existing page.
                Rectangle rectangleSelected = xTab.TabPages[xTab.SelectedIndex].TabRectangle;

                using (System.Drawing.SolidBrush solidBrushBorder= new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(solidBrushBorder, xTab.BorderWidth))
                    {
                        // The points run from the selected tab's bottom-left out to the left edge,
                        // down, across the bottom, up the right side, and back to the selected
                        // tab's bottom-right. The segment under that tab stays undrawn.
                        // CurrentOffSet is added to both tab points because stored tab rectangles
                        // are unshifted.
                        g.DrawLines(borderPen, new Point[]
						{
							new Point(rectangleSelected.X + xTab.CurrentOffSet, rectangleSelected.Y + iTabHeight),
							new Point(iX, iY + iTabHeight),
							new Point(iX , iY + iHeight - iBorderWidth),
							new Point(iX + iWidth - 2 * iBorderWidth, iY + iHeight - iBorderWidth),
							new Point(iX + iWidth - 2 * iBorderWidth, iY + iTabHeight),
							new Point(rectangleSelected.X + rectangleSelected.Width + xTab.CurrentOffSet, rectangleSelected.Y + iTabHeight)
						});
                    }
                }
            }
        }

        /// <summary>
        /// Works in two phases. First every page gets a TabRectangle in unshifted coordinates. Then
        /// visible pages are filled, labelled and separated, each at X + CurrentOffSet. When the
        /// control has no TabRectangle, every page's rectangle is cleared instead.
        /// </summary>
        public void DrawTabs(System.Drawing.Graphics g, XTabControl xTab)
        {
            //画标签
            if (xTab.TabRectangle != Rectangle.Empty)
            {
                using (Brush broBorder = new SolidBrush(xTab.BorderColor))
                {
                    using (Brush broSelect = new SolidBrush(xTab.SelectedTabBackColor))
                    {
                        using (Brush broMouseover = new SolidBrush(xTab.HoverTabBackColor))
                        {
                            using (Brush broBlack = new SolidBrush(Color.Black))
                            {
                                using (Pen borderPen = new Pen(broBorder))
                                {
                                    // Text is both measured and drawn with this 9-point font, so
                                    // the measured widths match the painted text.
                                    using (Font FondNormal = new Font("", 9f))
                                    {
                                        int iX = xTab.ClientRectangle.X;                                            //标签背景x坐标
                                        int iY = xTab.ClientRectangle.Y;                                            //标签背景y坐标
                                        int iBitmapInTabWidth = 2;                                                  //标签图片与Tab的间隔
                                        int iBitmapTextWidth = 1;                                                   //标签图片和文字的间隔
                                        int iTabX = xTab.ClientRectangle.X;                                         //当前检测到的Tab的x坐标
                                        int iTabY = xTab.ClientRectangle.Y;                                         //当前检测到的Tab的y坐标
                                        int iTabWidth = 0;                                                          //当前检测到的Tab宽度
                                        int iTabHeight = xTab.TabHeight;                                            //当前检测到的Tab高度
                                        XTabPage tabPageTemp = null;                                                //临时标签
                                        Image imageSelect = null;                                                   //标签中的图片
                                        Rectangle rectangleSelectPage = Rectangle.Empty;                            //标签位置区
                                        int iBitmapWidth = 16;                                                      //标签图片宽度
                                        int iBitmapHeight = 16;                                                     //标签图片高度
                                        // Vertical inset that centres a 16-pixel image in the tab.
                                        // For example, TabHeight 20 gives (20 − 16) / 2 = 2, and
                                        // integer division drops an odd remainder.
                                        int iBitmapTop = (iTabHeight - iBitmapHeight) / 2;                          //标签图片的Top位置（相对于标签的开始边）
                                        int iStringTop = 0;

                                        SizeF stringSize;

                                        int iCurrentOffSet = xTab.CurrentOffSet;                                    //当前偏移位置
                                        //为每一个TabPage确定位置区
                                        for (int i = 0; i < xTab.TabCount; i++)
                                        {
                                            // The layout loop checks no Hided flag, so hidden
                                            // pages still get a rectangle, take up width and push
                                            // later tabs to the right.
                                            tabPageTemp = xTab.TabPages[i];
                                            //记录下Image的宽度
                                            imageSelect = tabPageTemp.Image;
                                            if (null != imageSelect)
                                            {
                                                // An image adds its pixel width plus one
                                                // iBitmapTextWidth gap on each side.
                                                iTabWidth += (imageSelect.Width + 2 * iBitmapTextWidth);
                                            }
                                            //获得字符串的长度，并且保存字符串的宽度
                                            stringSize = g.MeasureString(tabPageTemp.Text, FondNormal);
                                            // Centres the measured text height within the tab and
                                            // shifts it down by BorderWidth.
                                            iStringTop = (iTabHeight - System.Convert.ToInt32(stringSize.Height)) / 2 + xTab.BorderWidth;
                                            iTabWidth += System.Convert.ToInt32(stringSize.Width);
                                            // The tab width is the image part, the rounded text
                                            // width and 2 pixels of padding on each side. A
                                            // 16-pixel image with 40-pixel text gives 16 + 2 + 40
                                            // + 4 = 62, so the next tab starts 62 pixels to the
                                            // right.
                                            iTabWidth += (2 * iBitmapInTabWidth);
                                            //设置当前标签的开始x,Y坐标和宽度高度
                                            tabPageTemp.TabRectangle = new Rectangle(iTabX, iTabY, iTabWidth, iTabHeight);
                                            //为下一次循环准备x位置
                                            iTabX += iTabWidth;
                                            // Reset so the next page's width is accumulated from
                                            // zero.
                                            iTabWidth = 0;
                                        }

                                        //为标签背景上图片、文字和和背景颜色
                                        for (int i = 0; i < xTab.TabCount; i++)
                                        {
                                            //获得当前的标签
                                            tabPageTemp = xTab.TabPages[i];
                                            //判断当前的标签是否应该被隐藏

                                            if (tabPageTemp.Hided == false)
                                            {
                                                //取得标签的位置
                                                rectangleSelectPage = tabPageTemp.TabRectangle;
                                                // The selected page gets SelectedTabBackColor. The
                                                // hovered page gets HoverTabBackColor only when it
                                                // is not also selected, and other pages get no fill
                                                // here.
                                                imageSelect = tabPageTemp.Image;

                                                //如果是被选中的标签
                                                if (i == xTab.SelectedIndex)
                                                {
                                                    //填充被选中TabPage的背景颜色
                                                    g.FillRectangle(broSelect, rectangleSelectPage.X + iCurrentOffSet, rectangleSelectPage.Y, rectangleSelectPage.Width, rectangleSelectPage.Height);
                                                }
                                                else if (i == xTab.HoverIndex)
                                                {
                                                    //填充鼠标划过的TabPage的背景颜色
                                                    g.FillRectangle(broMouseover, rectangleSelectPage.X + iCurrentOffSet, rectangleSelectPage.Y, rectangleSelectPage.Width, rectangleSelectPage.Height);
                                                }

                                                //如果有图片，放置标签图片
                                                if (null != imageSelect)
                                                {
                                                    //重新计算iTabX、ITabY的位置，便于画String
                                                    iTabX = rectangleSelectPage.X + iBitmapInTabWidth + iBitmapTextWidth + imageSelect.Width + iBitmapTextWidth;

                                                    // The image is scaled to 16×16 and placed 2 ×
                                                    // iBitmapTextWidth from the tab's left edge. Text
                                                    // then starts at X + 2 + 1 + image width + 1, which
                                                    // is X + 20 for a 16-pixel image.
                                                    g.DrawImage(tabPageTemp.Image, rectangleSelectPage.X + 2 * iBitmapTextWidth + iCurrentOffSet, rectangleSelectPage.Y + iBitmapTop, iBitmapWidth, iBitmapHeight);

                                                    g.DrawString(tabPageTemp.Text, FondNormal, broBlack, iTabX + iCurrentOffSet, iTabY + iStringTop);
                                                }
                                                else
                                                {
                                                    // Without an image the text starts iBitmapInTabWidth
                                                    // (2 pixels) inside the tab.
                                                    iTabX = rectangleSelectPage.X + iBitmapInTabWidth;                          //标签中无图片标签文字的相对开始x位置
                                                    g.DrawString(tabPageTemp.Text, FondNormal, broBlack, iTabX + iCurrentOffSet, iTabY + iStringTop);      //标签中无图片的标签文字开始的y位置
                                                }
                                            }
                                        }

                                        //写标签之间的分界线
                                        for (int i = 0; i < xTab.TabCount; i++)
                                        {
                                            // Separators are drawn after all the fills, so no
                                            // later background can paint over them.
                                            tabPageTemp = xTab.TabPages[i];
                                            if (tabPageTemp.Hided == false)
                                            {
                                                //取得标签的位置
                                                rectangleSelectPage = tabPageTemp.TabRectangle;
                                                // A full-height vertical line at each visible tab's
                                                // right edge, shifted by the same offset as the
                                                // fills.
                                                g.DrawLine(borderPen, new Point(rectangleSelectPage.X + rectangleSelectPage.Width + iCurrentOffSet, iTabY), new Point(rectangleSelectPage.X + rectangleSelectPage.Width + iCurrentOffSet, iTabY + xTab.TabHeight));
                                            }
                                        }


                                        //为划线做准备
                                        tabPageTemp = xTab.TabPages[xTab.SelectedIndex];
                                        // Completes the selected tab's outline with its left and
                                        // top edges. The separator loop supplies the right edge,
                                        // and DrawBorder leaves the bottom open.
                                        rectangleSelectPage = tabPageTemp.TabRectangle;

                                        g.DrawLines(borderPen, new Point[] { new Point(rectangleSelectPage.X + iCurrentOffSet, rectangleSelectPage.Y + iTabHeight), new Point(rectangleSelectPage.X + iCurrentOffSet, rectangleSelectPage.Y), new Point(rectangleSelectPage.X + rectangleSelectPage.Width + iCurrentOffSet, rectangleSelectPage.Y) });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < xTab.TabCount; i++)
                {
                    // With no tab strip, clearing every TabRectangle stops any page from keeping a
                    // position from an earlier layout.
                    xTab.TabPages[i].TabRectangle = Rectangle.Empty;
                }
            }
        }

        /// <summary>
        /// Places the scroll image at the right end of a top tab strip, with its left half stored
        /// as ScrollRectA and its right half as ScrollRectB. Any alignment other than Top leaves
        /// both areas empty and draws nothing.
        /// </summary>
        public void DrawScrollButton(System.Drawing.Graphics g, XTabControl xTab)
        {
            // Both areas are reset before any early return, so a button from a previous pass
            // cannot linger in them.
            xTab.ScrollRectA = Rectangle.Empty;
            xTab.ScrollRectB = Rectangle.Empty;
            // No button is drawn without a ScrollImageButton, or when HideTabWhenOneTab is set and
            // there are fewer than two tabs.
            if (xTab.ScrollImageButton == null || (xTab.HideTabWhenOneTab && xTab.TabCount < 2))
            {
                xTab.ScrollRectA = Rectangle.Empty;
                xTab.ScrollRectB = Rectangle.Empty;
                return;
            }
            Image img = null;
            int iImageWidth = 0;
            int iImageHeight = 0;
            int x =0, y=0;
            switch (xTab.Alignment)
            {
                case TabAlignment.Top:
                    img = xTab.ScrollImageButton;
                    iImageWidth = img.Width;
                    iImageHeight = img.Height;

                    // rows is the ceiling of image height over TabHeight. For example, a 40-pixel
                    // image with TabHeight 18 gives 40 / 18 = 2, plus 1 for the remainder, so 3. A
                    // TabHeight of zero makes the modulo throw DivideByZeroException.
                    int rows = iImageHeight % xTab.TabHeight > 0 ? iImageHeight / xTab.TabHeight + 1 : iImageHeight / xTab.TabHeight;
                    // The image sits flush with the client's right edge, and its top is rows
                    // pixels below the tab strip's top.
                    x = xTab.ClientRectangle.X + xTab.ClientRectangle.Width - iImageWidth;
                    y = xTab.TabRectangle.Y + rows;
                    
                    // The image is split down the middle. With an odd width such as 31, A covers
                    // columns 0–14 and B covers 15–29, so the last column falls outside both
                    // areas.
                    xTab.ScrollRectA =new Rectangle(x, y, iImageWidth / 2, iImageHeight);
                    xTab.ScrollRectB = new Rectangle(x + iImageWidth / 2, y, iImageWidth / 2, iImageHeight);
                    break;

                default:
                    return;
            }


            g.DrawImage(img, x, y, iImageWidth, iImageHeight);
            
            // MouseInRectA and MouseInRectB are read from the control, and the matching half gets
            // a BorderColor outline.
            if (xTab.MouseInRectA)
            {
                using (SolidBrush borderBrush = new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(borderBrush))
                    {
                        g.DrawRectangle(borderPen, x, y,
                             xTab.ScrollRectA.Width -xTab.BorderWidth,
                              xTab.ScrollRectB.Height -xTab.BorderWidth);
                            
                    }
                }
            }
            if (xTab.MouseInRectB)
            {
                using (SolidBrush borderBrush = new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(borderBrush))
                    {
                        g.DrawRectangle(borderPen, xTab.ScrollRectB.X, xTab.ScrollRectB.Y,
                             xTab.ScrollRectA.Width -xTab.BorderWidth * 2,
                              xTab.ScrollRectB.Height -xTab.BorderWidth);                       
                    }
                }
            }
        }
        #endregion
    }
}
