/*
 * Paints an XTabControl as a vertical column of fixed-size tabs at the client's left, each showing
 * only a centred image, beside a white page area. DrawTabs pins page 0 at the top and stacks the
 * other visible pages below it, shifted by CurrentOffSet. Pages that do not fit get an empty
 * TabRectangle. When any page is clipped or hidden, or the control is animating,
 * ComputeScrollRectangle locates the scroll image, and tabs overlapping it are cleared too.
 * DrawScrollButton then paints the image and stores its halves in ScrollRectA and ScrollRectB.
 * DrawBorder frames XTabPageRectangle on its own.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// MSN聊天窗口的XTab风格
    /// </summary>
    public class MsnStyleDrawer:IXTabDrawer 
    {
        #region IXTabDrawer 成员

        /// <summary>
        /// Fills XTabPageRectangle with white and strokes its top, right and bottom edges in
        /// BorderColor. The left side is not stroked here.
        /// </summary>
        public void DrawBorder(System.Drawing.Graphics g, XTabControl xTab)
        {
            //绘制边框
            Rectangle xTabPageRect = xTab.XTabPageRectangle;
            int x = xTabPageRect.X, y = xTabPageRect.Y,
            width = xTabPageRect.Width, height = xTabPageRect.Height,
            borderWidth = xTab.BorderWidth;
            // One brush and one pen are reused. The brush is recoloured to white for the fill and
            // the pen to BorderColor for the edges, so the SelectedTabBackColor used to create
            // them is never what gets painted.
            using (SolidBrush borderBrush = new SolidBrush(xTab.SelectedTabBackColor))
            {
                // float.Parse of the integer's string form turns BorderWidth into the pen's float
                // width.
                using (Pen pen =
                new
               Pen(borderBrush, float.Parse(xTab.BorderWidth.ToString())))
                {
                    //白色填充内容绘图面
                    borderBrush.Color = Color.White;
                    g.FillRectangle(borderBrush, xTabPageRect);
                    //绘制边
                    pen.Color = xTab.BorderColor;
                    // Three segments: top-left to top-right, down the right side, then back along
                    // the bottom to the left.
                    g.DrawLines(pen, new Point[]
                                        {
                                            new Point(x,y),
                                            new Point(x+width,y),
                                            new Point(x+width,y+height),
                                            new Point(x,y+height)
                                        });
                }
            }
        }

        /// <summary>
        /// Lays out and paints the tab column in phases. It computes each page's TabRectangle and
        /// clears those that overflow or sit under the scroll button. It then fills hover and
        /// selected backgrounds, centres images, draws separators and paints page 0. Last it
        /// outlines the selected tab, draws the column's right edge with a gap beside that tab, and
        /// draws the scroll button if one was placed.
        /// </summary>
        public void DrawTabs(System.Drawing.Graphics g, XTabControl xTab)
        {
            using (SolidBrush borderBrush = new SolidBrush(xTab.BorderColor))
            {
                using (SolidBrush mouseoverBrush = new SolidBrush(xTab.HoverTabBackColor))
                {
                    using (SolidBrush selectedBrush = new SolidBrush(xTab.SelectedTabBackColor))
                    {
                        using (Pen pen =
                        new
                        Pen(borderBrush, float.Parse(xTab.BorderWidth.ToString())))
                        {
                            //绘制标签
                            int tabCount = xTab.TabCount;
                            XTabPage tabPageTemp = null;
                            Image imageSelect = null;
                            Rectangle tabRectangle = xTab.ClientRectangle;
                            int x = tabRectangle.X, y = tabRectangle.Y,
                             width = tabRectangle.Width,
                             
                             height = tabRectangle.Height,
                             tabWidth = xTab.TabWidth,
                             tabHeight = xTab.TabHeight,
                             borderWidth = xTab.BorderWidth;

                            // tabCalcIndex counts slots below page 0 and advances only for pages
                            // that are not hidden, so hidden pages leave no gap in the column.
                            int selectedIndex = xTab.SelectedIndex,
                                hoverIndex = xTab.HoverIndex,
                                tabOffset = xTab.CurrentOffSet,                  //当前偏移位置;
                                positionX = 0,
                                positionY = 0,
                                leftPosition = 0,
                                rightPosition = 0,
                                tabCalcIndex = 1,
                                imageWidth = 0,
                                imageHeight = 0;
                            Rectangle upRect = Rectangle.Empty;
                            Rectangle downRect = Rectangle.Empty;
                            //标志一下，表示是否有标签回越界
                            bool outTab = false;
                            #region 计算标签位置，检测越界
                            //把第一个Tab设置成x，y开始
                            tabPageTemp = xTab.TabPages[0];
                            if (tabPageTemp == null) { return; }
                            // Page 0 is fixed at the client origin, ignores CurrentOffSet and is
                            // forced visible. Its rectangle is never cleared later in this method.
                            tabPageTemp.TabRectangle = new Rectangle(x, y, tabWidth, tabHeight); //设置当前标签的开始x,Y坐标和宽度高度
                            tabPageTemp.Hided = false;
                            //检测其余Tab是否越界
                            for (int i = 1; i < tabCount; i++)
                            {
                                tabPageTemp = xTab.TabPages[i];
                                // A null page stops the layout pass.
                                if (tabPageTemp == null)
                                {
                                    break;
                                }
                                // A hidden page gets an empty rectangle and also sets outTab, so a
                                // hidden page alone is enough to trigger the scroll-button
                                // calculation.
                                if (tabPageTemp.Hided == true)
                                {
                                    outTab = true;
                                    tabPageTemp.TabRectangle = Rectangle.Empty;
                                    continue;
                                }
                                //坐标自增
                                leftPosition = y + tabCalcIndex * tabHeight + tabOffset;
                                // Example: with y 0, TabHeight 30 and offset 0, the first slot
                                // below page 0 spans 30..60. With a client height of 200, the
                                // sixth slot spans 180..210, fails rightPosition <= height and is
                                // cleared. A negative CurrentOffSet moves every slot up.
                                rightPosition = leftPosition + tabHeight;
                                if (rightPosition <= height)//当前Tab是否越界
                                {
                                    tabPageTemp.TabRectangle = new Rectangle(x, leftPosition, tabWidth, tabHeight);
                                }
                                else
                                {
                                    outTab = true;
                                    tabPageTemp.TabRectangle = Rectangle.Empty;
                                }
                                tabCalcIndex++;
                            }
                            // Scroll rectangles are computed only when something is clipped or
                            // hidden, or while animating. Otherwise upRect stays empty, and
                            // neither the extra clearing nor the button happens.
                            if (outTab || xTab.Animating)
                            {
                                ComputeScrollRectangle(xTab, out upRect, out downRect);
                            }
                            // upRect is non-empty only for Left alignment with a
                            // ScrollImageButton, as ComputeScrollRectangle shows.
                            if (upRect != Rectangle.Empty)   //越界了，屏蔽
                            {
                                for (int i = 1; i < tabCount; i++)
                                {
                                    tabPageTemp = xTab.TabPages[i];
                                    if (tabPageTemp == null)
                                    {
                                        break;
                                    }
                                    if (tabPageTemp.Hided == true)
                                    {
                                        continue;
                                    }
                                    tabRectangle = tabPageTemp.TabRectangle;
                                    if (tabRectangle != Rectangle.Empty)
                                    {
                                        // A tab whose bottom reaches the button's top is cleared,
                                        // including one ending exactly there. For example, a
                                        // button top of 160 clears a tab at 150..180 even though
                                        // it fit the client height.
                                        if (tabRectangle.Y + tabHeight >= upRect.Y)
                                        {
                                            tabPageTemp.TabRectangle = Rectangle.Empty;
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region 画Tab上面的东西

                            //画Tab
                            //鼠标指针移动过的Tab
                            for (int i = 1; i < tabCount; i++)
                            {
                                // These loops start at 1 because page 0 is painted separately
                                // after them.
                                tabPageTemp = xTab.TabPages[i];
                                if (tabPageTemp == null) { continue; }
                                if (tabPageTemp.Hided == true) { continue; } //如果已经隐藏直接不绘制，下一步
                                tabRectangle = tabPageTemp.TabRectangle;
                                if (tabRectangle == Rectangle.Empty)
                                {
                                    continue;
                                }
                                // Hover is filled before selection, so a tab that is both ends up
                                // in the selected colour.
                                if (i == hoverIndex)
                                {
                                    //绘制鼠标经过的颜色
                                    g.FillRectangle(mouseoverBrush,
                                        tabRectangle.X, tabRectangle.Y,
                                        tabWidth, tabHeight);
                                }
                                if (i == selectedIndex)
                                {
                                    //当选中Tab
                                    g.FillRectangle(selectedBrush,
                                        tabRectangle.X, tabRectangle.Y,
                                        tabWidth, tabHeight);
                                }

                            }
                            //画Tab图片
                            for (int i = 1; i < tabCount; i++)
                            {
                                tabPageTemp = xTab.TabPages[i];
                                if (tabPageTemp == null)
                                {
                                    continue;
                                }
                                if (tabPageTemp.TabRectangle == Rectangle.Empty)
                                {
                                    continue;
                                }
                                // GetTabImage supplies the picture, which is centred in the fixed
                                // tab size. For example, a 16×16 image in a 40×30 tab lands at X +
                                // 12, Y + 7.
                                imageSelect = xTab.GetTabImage(tabPageTemp);
                                if (imageSelect != null)
                                {
                                    imageWidth = imageSelect.Width; imageHeight = imageSelect.Height;
                                    //计算图标坐标
                                    tabRectangle = tabPageTemp.TabRectangle;
                                    positionX = tabRectangle.X + (tabWidth - imageWidth) / 2;
                                    positionY = tabRectangle.Y + (tabHeight - imageHeight) / 2;
                                    g.DrawImage(imageSelect, positionX, positionY);
                                }
                            }
                            //画Tab之间横线
                            for (int i = 1; i < tabCount; i++)
                            {
                                tabPageTemp = xTab.TabPages[i];
                                if (tabPageTemp == null)
                                {
                                    continue;
                                }
                                if (tabPageTemp.TabRectangle == Rectangle.Empty)
                                {
                                    continue;
                                }
                                tabRectangle = tabPageTemp.TabRectangle;
                                // A horizontal line under each laid-out tab separates it from the
                                // next one.
                                g.DrawLine(pen,
                                    tabRectangle.X, tabRectangle.Y + tabHeight,
                                    tabRectangle.X + tabWidth, tabRectangle.Y + tabHeight);
                            }
                            //第一个Tab的绘制
                            tabPageTemp = xTab.TabPages[0];
                            // Page 0 uses the same hover-then-selected fill order, centred image
                            // and bottom line as the other tabs, but its rectangle is never
                            // checked for empty.
                            if (tabPageTemp != null)
                            {
                                tabRectangle = tabPageTemp.TabRectangle;
                                //Tab相关
                                if (hoverIndex == 0) { g.FillRectangle(mouseoverBrush, tabRectangle); }
                                if (selectedIndex == 0) { g.FillRectangle(selectedBrush, tabRectangle); }
                                //图片
                                imageSelect = xTab.GetTabImage(tabPageTemp);
                                if (imageSelect != null)
                                {
                                    imageWidth = imageSelect.Width; imageHeight = imageSelect.Height;
                                    //计算图标坐标
                                    positionX = tabRectangle.X + (tabWidth - imageWidth) / 2;
                                    positionY = tabRectangle.Y + (tabHeight - imageHeight) / 2;
                                    g.DrawImage(imageSelect, positionX, positionY, imageWidth, imageHeight);
                                }
                                //底线
                                g.DrawLine(pen, tabRectangle.X,
                                    tabRectangle.Y + tabHeight, tabRectangle.X + tabWidth,
                                    tabRectangle.Y + tabHeight);
                            }
                            //被选中的Tab的左边线和上边线
                            tabPageTemp = xTab.TabPages[selectedIndex];
                            // Left and top edges of the selected tab, skipped when it has been
                            // scrolled out or clipped.
                            if (tabPageTemp != null)
                            {
                                tabRectangle = tabPageTemp.TabRectangle;
                                if (tabRectangle != Rectangle.Empty)
                                {
                                    positionX = tabRectangle.X;
                                    positionY = tabRectangle.Y;
                                    g.DrawLines(pen,
                                        new Point[]{new Point(positionX,positionY+tabHeight),
                                                    new Point(positionX,positionY),
                                                    new Point(positionX+tabWidth,positionY)});
                                }
                            }
                            //画右边竖线
                            tabPageTemp = xTab.TabPages[selectedIndex];
                            if (tabPageTemp != null)
                            {
                                // The column's right edge runs at x + tabWidth − borderWidth.
                                // Beside a visible selected tab it is drawn in two pieces, above
                                // and below that tab, leaving a gap so the tab opens onto the
                                // page.
                                bool drawnBesideSelected = false;
                                if (tabPageTemp.Hided == false)
                                {
                                    tabRectangle = tabPageTemp.TabRectangle;
                                    if (tabRectangle != Rectangle.Empty)
                                    {
                                        positionX = tabRectangle.X;
                                        positionY = tabRectangle.Y;
                                        g.DrawLine(pen, x + tabWidth - borderWidth, y,
                                            positionX + tabWidth - borderWidth, positionY);
                                        g.DrawLine(pen, tabRectangle.X + tabWidth - borderWidth,
                                            positionY + tabHeight, x + tabWidth - borderWidth, y + height);
                                        drawnBesideSelected = true;
                                    }
                                }
                                // If the selected page is hidden or has no rectangle, the edge is
                                // one unbroken line the full client height.
                                if (!drawnBesideSelected)
                                {
                                    g.DrawLine(pen, x + tabWidth - borderWidth, y,
                                        x + tabWidth - borderWidth, y + height);
                                }
                            }
                            //画箭头按钮
                            if (upRect != Rectangle.Empty)
                            {
                                // Drawn only when upRect was set, which ties the button to the
                                // same conditions that cleared tabs beneath it.
                                DrawScrollButton(g, xTab);
                            }
                            #endregion
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 计算滚动按钮的位置
        /// </summary>
        /// <param name="xTab"></param>
        /// <param name="upRect">向上的箭头的坐标及大小返回对象</param>
        /// <param name="downRect">向下箭头的坐标及大小返回对象</param>
        private void ComputeScrollRectangle(XTabControl xTab, out Rectangle upRect, out Rectangle downRect)
        {
            Image image = null;
            int x = 0, y = 0, width = 0, height = 0;
            //保存当前状态
            int tabWidth = xTab.TabWidth,
                tabHeight = xTab.TabHeight,
                borderWidth = xTab.BorderWidth;
            //结果返回对象
            upRect = Rectangle.Empty;
            downRect = Rectangle.Empty;
            // Without a scroll image both results stay empty.
            if (xTab.ScrollImageButton == null) { return; }
            Rectangle rectangle = xTab.ClientRectangle;
            width = rectangle.Width; height = rectangle.Height;
            int xTabCount = xTab.TabCount;
            switch (xTab.Alignment)
            {
                case TabAlignment.Left:
                    image = xTab.ScrollImageButton;
                    // RotateFlip changes the shared ScrollImageButton instance in place. The size
                    // read next is therefore the rotated one, each call rotates it again, and
                    // DrawScrollButton rotates the same image as well.
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                    width = image.Width;//重新设置width height的值
                    height = image.Height;
                    // The button is centred in the tab column and pinned to the client's bottom,
                    // with upRect as its upper half and downRect as its lower half. For example, a
                    // 20×40 rotated image, tab width 40 and client 0..200 give x 10 and y 160, so
                    // upRect is (10,160,20,20) and downRect is (10,180,20,20).
                    x = (tabWidth - width) / 2;
                    y = rectangle.Y + rectangle.Height - height;
                    upRect = new Rectangle(x, y, width, height / 2);
                    downRect = new Rectangle(x, y + height / 2, width, height / 2);
                    break;
                // Right alignment reads the rotated size but leaves both rectangles empty. Other
                // alignments leave them empty as well.
                case TabAlignment.Right:
                    image = xTab.ScrollImageButton;
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                    width = image.Width;
                    height = image.Height;
                    break;
            }
         }

        /// <summary>
        /// 绘制滚动按钮
        /// </summary>
        /// <param name="g"></param>
        /// <param name="xTab"></param>
        public void DrawScrollButton(Graphics g, XTabControl xTab)
        {
    
            // Without a scroll image the hit areas are cleared and nothing is drawn.
            if (xTab.ScrollImageButton == null)
            {
                xTab.ScrollRectA = Rectangle.Empty;
                xTab.ScrollRectB = Rectangle.Empty;
                return;
            }
            Image image = null;
            int imageWidth = 0, imageHeight = 0,
                x = 0, y = 0;
            int tabWidth = xTab.TabWidth,
                tabHeight = xTab.TabHeight,
                borderWidth = xTab.BorderWidth;
            Rectangle rectangle = xTab.ClientRectangle;
            int width = rectangle.Width,
                height = rectangle.Height;
            switch (xTab.Alignment)
            {
                // Left alignment repeats ComputeScrollRectangle's geometry and stores the upper
                // half on the control as ScrollRectA and the lower half as ScrollRectB.
                case TabAlignment.Left:
                    image = xTab.ScrollImageButton;
                    // This is another in-place RotateFlip of the same shared image.
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                    imageWidth = image.Width;//重新设置imageWidth imageHeight的值
                    imageHeight = image.Height;
                    x = (tabWidth - imageWidth) / 2;
                    y = rectangle.Y + height - imageHeight;
                    xTab.ScrollRectA= new Rectangle(x, y, imageWidth, imageHeight / 2);
                    xTab.ScrollRectB= new Rectangle(x, y + imageHeight / 2, imageWidth, imageHeight /2);
                    break;
                case TabAlignment.Right:
                    image = xTab.ScrollImageButton;
                    image.RotateFlip(RotateFlipType.Rotate90FlipX);
                    imageWidth = image.Width;
                    imageHeight = image.Height;
                    break;
                // Top and Bottom return without drawing and without touching ScrollRectA or
                // ScrollRectB.
                case TabAlignment.Top:
                    
                    return;
                case TabAlignment.Bottom:

                    return;
            }
            g.DrawImage(image, x, y, imageWidth, imageHeight);

            // The half under the mouse, as reported by MouseInRectA or MouseInRectB, gets a
            // BorderColor outline sized from the stored areas less the border width.
            if (xTab.MouseInRectA)
            {
                using (SolidBrush borderBrush = new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(borderBrush))
                    {
                        g.DrawRectangle(borderPen, x, y,
                             xTab.ScrollRectA.Width - borderWidth,
                              xTab.ScrollRectB.Height - borderWidth);
                            
                    }
                }
            }
            if (xTab.MouseInRectB)
            {
                using (SolidBrush borderBrush = new SolidBrush(xTab.BorderColor))
                {
                    using (Pen borderPen = new Pen(borderBrush))
                    {
                        g.DrawRectangle(borderPen, x, xTab.ScrollRectB.Y,
                             xTab.ScrollRectB.Width - borderWidth,
                              xTab.ScrollRectB.Height - borderWidth * 2);
                          
                    }
                }
            }
        }
        #endregion
    }
}
