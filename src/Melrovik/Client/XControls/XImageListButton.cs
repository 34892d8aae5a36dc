/*
 * Draws a horizontal row of image tiles with captions, lets the user pick one by clicking, and
 * shows left and right scroll arrows when the tiles are wider than the control. Adding items
 * through ImageCollection grows ImageSize to the largest image, which in turn resizes the
 * control's height. OnPaint runs DrawArea first, which decides overflow and sets _arrowsShown, and
 * then drawPics, which lays out tiles from the scroll offset _allmargin. The mouse handlers
 * hit-test against the _arrowsShown value left by the last paint. They scroll by one slot per
 * arrow click or change SelectedIndex, and SelectedChanged is raised only from the click path.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Melrovik.Client.XControls
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing.Design;

    public class XImageListButton : Control
    {
        #region 公共静态变量

        /// <summary>
        /// Besides the arrow strip width, this constant pads each tile by WidthArraw - 6 = 14 px
        /// and adds 20 px to the control height, so changing it moves the whole layout.
        /// </summary>
        private const Int32 WidthArraw = 20;//方向改变的按钮宽

        #endregion

        #region 内部变量

        private Image imageBackground;
        private Image selectedImageBackground;
        private Image rightArrowImage;
        private Image leftArrowImage;
        private Int32 splitWidth;
        private readonly ImageCollection _images;
        private Size _imageSize;
        private Boolean _isMouseDown;
        private Boolean _isOverArrow;
        /// <summary>
        /// -1 means nothing is selected; tiles are compared to it by index in drawPics.
        /// </summary>
        private Int32 _selectedIndex;
        /// <summary>
        /// Horizontal pixel offset of the first slot from the left edge of showArea(). Arrow clicks
        /// move it one slot at a time, and moveLeft caps it at 0. When no arrows are shown,
        /// drawPics overwrites it with a centring value.
        /// </summary>
        private Int32 _allmargin;
        /// <summary>
        /// Only DrawArea assigns this during a paint, so hit tests and showArea() always reflect
        /// the most recent paint.
        /// </summary>
        private Boolean _arrowsShown = false;//标识图片是否越界
        private EventHandler _selectedChanged;
        private IContainer components;

        #endregion

        public XImageListButton()
        {
            // UserPaint with OptimizedDoubleBuffer means OnPaint draws everything without flicker.
            // ResizeRedraw makes the control repaint on resize, so the overflow decision in
            // DrawArea is re-evaluated.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            _images = new ImageCollection(this);
            InitializeComponent();
            splitWidth = 4;
            this._imageSize = new Size(32, 32);
            // ImageSize starts at 32x32 and is only ever raised by ImageCollection, so images
            // smaller than this are stretched up to it.
            this._selectedIndex = -1;
            this._allmargin = 0;
        }

        /// <summary>
        /// Wraps a List&lt;ImageItem&gt; so that inserts and public indexer writes grow the owner's
        /// ImageSize. Removals leave ImageSize at its grown value.
        /// </summary>
        [Editor("System.Windows.Forms.Design.ImageCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public class ImageCollection : IList<ImageItem>
        {
            private readonly XImageListButton _owner;
            private readonly List<ImageItem> list = new List<ImageItem>();

            internal ImageCollection(XImageListButton parent)
            {
                _owner = parent;
            }

            /// <summary>
            /// Takes the larger of each dimension. For example, with ImageSize 32x32 and a 48x24
            /// image the result is 48x32, so ImageSize never shrinks. Assigning it also resets the
            /// owner's height through the ImageSize setter.
            /// </summary>
            private void adjustSize(Image image)
            {
                if (image == null)
                    return;
                int w = image.Width;
                int h = image.Height;
                if (w < _owner.ImageSize.Width)
                    w = this._owner.ImageSize.Width;
                if (h < _owner.ImageSize.Height)
                    h = this._owner.ImageSize.Height;

                _owner.ImageSize = new Size(w, h);
            }

            #region IList<ImageItem> Members

            /// <summary>
            /// Every Add overload goes through here, so each insert both resizes and schedules a
            /// repaint.
            /// </summary>
            public void Insert(int index, ImageItem item)
            {
                list.Insert(index, item);
                adjustSize(item.Image);
                _owner.Invalidate();
            }

            public void Add(ImageItem item)
            {
                this.Insert(Count, item);
            }

            public void Add(string key,Image image)
            {
                var item = new ImageItem();
                item.Key = key;
                item.Image = image;
                this.Insert(Count, item);
            }

            public ImageItem this[Int32 index]
            {
                get { return list[index]; }
                // This grows ImageSize like Insert does, but it does not invalidate, so the new
                // image appears on the next repaint.
                set
                {
                    list[index] = value;
                    adjustSize(value.Image);
                }
            }

            /// <summary>
            /// Clear does not reset SelectedIndex, scroll offset or ImageSize.
            /// </summary>
            public void Clear()
            {
                list.Clear();
            }

            int IList<ImageItem>.IndexOf(ImageItem item)
            {
                return list.IndexOf(item);
            }

            void IList<ImageItem>.RemoveAt(int index)
            {
                list.RemoveAt(index);
            }

            ImageItem IList<ImageItem>.this[int index]
            {
                get { return list[index]; }
                set { list[index] = value; }
            }

            #endregion

            #region ICollection<ImageItem> Members

            bool ICollection<ImageItem>.Contains(ImageItem item)
            {
                return list.Contains(item);
            }

            void ICollection<ImageItem>.CopyTo(ImageItem[] array, int arrayIndex)
            {
                list.CopyTo(array, arrayIndex);
            }

            public Int32 Count
            {
                get { return list.Count; }
            }

            bool ICollection<ImageItem>.IsReadOnly
            {
                get { return false; }
            }

            bool ICollection<ImageItem>.Remove(ImageItem item)
            {
                return list.Remove(item);
            }

            #endregion

            #region IEnumerable<ImageItem> Members

            IEnumerator<ImageItem> IEnumerable<ImageItem>.GetEnumerator()
            {
                return list.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return list.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// 选择变化事件
        /// </summary>
        public event EventHandler SelectedChanged
        {
            add { _selectedChanged += value; }
            remove { _selectedChanged -= value; }
        }

        /// <summary>
        /// 获取或设置 图片列表集合
        /// </summary>
        [MergableProperty(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(null)]
        public ImageCollection Items
        {
            get { return _images; }
        }


        /// <summary> 
        /// 选择的背景图片
        /// </summary>
        public Image SelectedImageBackground
        {
            get { return selectedImageBackground; }
            set { selectedImageBackground = value; }
        }

        /// <summary>
        /// 按钮右方向图片
        /// </summary>
        public Image RightArrowImage
        {
            get { return rightArrowImage; }

            set { rightArrowImage = value; }
        }

        /// <summary>
        /// 按钮坐方向图片
        /// </summary>
        public Image LeftArrowImage
        {
            get { return leftArrowImage; }
            set { leftArrowImage = value; }
        }

        /// <summary>
        /// 图片背景
        /// </summary>
        public Image ImageBackground
        {
            get { return imageBackground; }
            set { imageBackground = value; }
        }


        /// <summary>
        /// 分割宽度(图片之前的间隔)
        /// </summary>
        public int SplitWidth
        {
            get { return splitWidth; }
            // Values of 4 or less are ignored. Since the field starts at 4, the spacing can be
            // raised but never lowered back to 4 or below.
            set
            {
                if (value > 4)
                    splitWidth = value;
            }
        }

        /// <summary>
        /// 获取或设置 图片列表集合外部尺寸。
        /// </summary>
        public Size ImageSize
        {
            get { return _imageSize; }
            private set
            {
                _imageSize = value;
                // The height passed here is ignored, because the Size setter always recomputes
                // height from ImageSize and the font.
                Size = new Size(Size.Width, ImageSize.Height);

            }
        }

        /// <summary>
        /// 编辑控件大小
        /// </summary>
        public new Size Size
        {
            // Height is always ImageSize.Height + whole font points + 25. For example, 32 + 8
            // (from an 8.25-point font) + 25 = 65. The new modifier hides Control.Size only when
            // the control is accessed through this type.
            get
            {
                return new Size(base.Size.Width, ImageSize.Height + (int)this.Font.SizeInPoints + WidthArraw + 5);
            }
            set { base.Size = new Size(value.Width, ImageSize.Height + (int)this.Font.SizeInPoints + WidthArraw + 5); }
        }

        /// <summary>
        /// 获取图片实际呈现的区域
        /// </summary>
        /// <returns></returns>
        private Rectangle showArea()
        {
            // With arrows shown, the tile area starts after the left arrow and loses both arrow
            // strips plus half a split. For example, a width of 300 and split 4 gives
            // Rectangle(20, 0, 258, h) with Right = 278.
            if (_arrowsShown)
                return new Rectangle(WidthArraw, 0, Size.Width - WidthArraw * 2 - splitWidth / 2, Size.Height);
            return new Rectangle(0, 0, Size.Width, Size.Height);
        }

        /// <summary>
        /// 选择的索引
        /// </summary>
        public int SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                // Setting the property never raises SelectedChanged, and setting -1 stores the
                // value without scrolling or repainting.
                _selectedIndex = value;
                if (this._selectedIndex != -1)
                {
                    // Each slot is ImageSize.Width + 14 + splitWidth wide, which is 50 px by
                    // default. This tests whether the right end of the selected slot lies past the
                    // visible area.
                    if ((SelectedIndex + 1) * (ImageSize.Width + WidthArraw - 6 + splitWidth) - splitWidth + _allmargin > showArea().Right)
                    {
                        // Worked example: 300 px wide, arrows shown, index 6. 7 * 50 - 4 + 0 = 346
                        // exceeds 278, so the offset becomes 278 - 350 - 40 = -112.
                        _allmargin = showArea().Right - (SelectedIndex + 1) * (ImageSize.Width + WidthArraw - 6 + splitWidth) - WidthArraw * 2;//确保最后一个可以显示出来
                    }
                    // This runs after the right-edge adjustment, so if both tests fire, keeping
                    // the left edge of the selected slot visible takes priority.
                    if (SelectedIndex * (ImageSize.Width + WidthArraw - 6 + splitWidth) + _allmargin < 0)
                    {
                        _allmargin = -SelectedIndex * (ImageSize.Width + WidthArraw - 6 + splitWidth);//首个显示出来
                    }
                    // Refresh repaints at once, so the new offset and highlight are drawn before
                    // the setter returns.
                    this.Refresh();
                }
            }
        }

        //鼠标移动
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point ptClick = e.Location;
            deal_pointer(ptClick);
            base.OnMouseMove(e);
        }

        //鼠标按下
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // DrawArea checks this before _isOverArrow, so while the button is down both arrows
            // use the pressed colour on any repaint.
            _isMouseDown = true;
            Point ptClick = e.Location;
            deal_pointer(ptClick);
            base.OnMouseDown(e);
        }

        //鼠标抬起
        protected override void OnMouseUp(MouseEventArgs e)
        {
            _isMouseDown = false;
            Point ptClick = e.Location;
            deal_pointer(ptClick);
            base.OnMouseUp(e);
        }

        //鼠标移动变化处理方法
        private void deal_pointer(Point ptClick)
        {
            // Both arrow strips are WidthArraw wide and span the full control height. Only the
            // strip under the pointer is invalidated, to limit repainting.
            if (_arrowsShown)//超边界时生成按钮
            {
                //左边按钮区域
                Rectangle rect = new Rectangle(0, 0, WidthArraw, this.Height);
                if (rect.Contains(ptClick))
                {
                    // _isOverArrow marks that the pointer is over an arrow, so DrawArea paints the
                    // arrows in the hover colour.
                    _isOverArrow = true;
                    Invalidate(rect);
                    return;
                }
                //右边按钮区域
                rect = new Rectangle(this.Width - WidthArraw, 0, WidthArraw, this.Height);
                if (rect.Contains(ptClick))
                {
                    _isOverArrow = true;
                    Invalidate(rect);
                    return;
                }
            }
            // Leaving the arrows clears hover once and repaints the whole control. Further moves
            // elsewhere then do nothing.
            if (_isOverArrow)
            {
                _isOverArrow = false;
                this.Refresh();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Clearing the pressed state before handling the click makes the repaint requested by
            // deal_pointerclick use the hover or normal arrow colour.
            _isMouseDown = false;
            Point ptClick = e.Location;
            deal_pointerclick(ptClick);
            base.OnMouseClick(e);
        }

        //鼠标点击时的处理方法
        private void deal_pointerclick(Point ptClick)
        {
            Rectangle rect;
            bool _isClicked = false;
            if (_arrowsShown)//超边界时生成按钮
            {
                rect = new Rectangle(0, 0, WidthArraw, this.Size.Height);
                //左边按钮区域
                if (rect.Contains(ptClick))
                {
                    moveLeft();
                    _isClicked = true;
                }
                rect = new Rectangle(this.Width - WidthArraw, 0, WidthArraw, this.Size.Height);
                //右边按钮区域
                if (rect.Contains(ptClick))
                {
                    moveRight();
                    _isClicked = true;
                }
            }
            if (!_isClicked)
            {
                // Both drawPics and this line measure from showArea().Left plus _allmargin, so
                // click positions and drawn tiles share one origin whether or not arrows are
                // shown.
                int stripX = ptClick.X - showArea().Left - _allmargin;
                // Example: no arrows, 3 items, width 300, so drawPics centres with _allmargin =
                // 75. A click at x = 130 gives stripX 55 and (55 + 2) / 50 = 1, which is the
                // second item. Integer division truncates toward zero, so small negative values
                // would also yield 0; that is why the sign is tested separately.
                int index = (stripX + splitWidth / 2) / (ImageSize.Width + WidthArraw - 6 + splitWidth);
                // Clicks past the last item or before the first one are ignored.
                if (stripX + splitWidth / 2 < 0 || index >= Items.Count)
                    return;
                //选择发生变化时发出这个事件
                if (index != _selectedIndex)
                {
                    // The index is stored, and the view scrolled, before handlers run, so they
                    // read the new SelectedIndex. The event is sent with null EventArgs.
                    SelectedIndex = index;
                    if (_selectedChanged != null)
                        _selectedChanged(this, null);
                }
            }
            //重绘
            rect = new Rectangle(WidthArraw, 0, Width - WidthArraw * 2, Height);
            // Only the band between the arrow strips is invalidated. This covers both a scroll and
            // a selection change.
            Invalidate(rect);
        }

        //向右移动
        private void moveRight()
        {
            // Scrolling right shifts the strip one slot left. The clamp keeps the strip's right
            // end from moving inside the visible width.
            int slotWidth = ImageSize.Width + WidthArraw - 6 + splitWidth;
            int allWidth = slotWidth * Items.Count;
            int controlWidth = showArea().Width;
            _allmargin -= ImageSize.Width + WidthArraw - 6 + splitWidth;
            // Example: 10 items of 50 px give allWidth 500. With a visible width of 258, repeated
            // clicks stop at an offset of 258 - 500 = -242.
            if (allWidth + _allmargin < controlWidth)//超出右边界时重新调整起点
                _allmargin = controlWidth - allWidth;
        }

        //向左移动
        private void moveLeft()
        {
            // Scrolling left shifts the strip one slot right, and 0 is the limit where the first
            // slot sits at the left edge.
            _allmargin += (ImageSize.Width + WidthArraw - 6 + splitWidth);
            if (_allmargin > 0)//超出左边界直接赋值为0
                _allmargin = 0;
        }

        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            //是否超过边界
            DrawArea(g);
            //图片
            drawPics(g);
        }

        //超过边界时绘制两边的箭头
        private void DrawArea(Graphics g)
        {
            // Overflow is judged against the full control width, not showArea(), so arrows appear
            // only when the tiles exceed the whole control.
            int slotWidth = ImageSize.Width + WidthArraw - 6 + splitWidth;
            int allWidth = slotWidth * Items.Count;
            int controlWidth = this.Size.Width;
            if (allWidth > controlWidth)//超出边界了
            {
                if (_isMouseDown)//按下时
                {
                    drawLeftArrow(g, Color.FromArgb(168, 181, 192));
                    drawRightArrow(g, Color.FromArgb(168, 181, 192));
                }
                else if (_isOverArrow)//移动时
                {
                    drawLeftArrow(g, Color.FromArgb(224, 231, 237));
                    drawRightArrow(g, Color.FromArgb(224, 231, 237));
                }
                else//普通时
                {
                    drawLeftArrow(g, Color.Transparent);
                    drawRightArrow(g, Color.Transparent);
                }
                // This flag must be set before drawPics runs in the same paint, because drawPics
                // and showArea() read it to choose between scrolling and centring.
                _arrowsShown = true;
            }
            else
                _arrowsShown = false;
        }

        //绘制左边的箭头
        private void drawLeftArrow(Graphics g, Color sideColor)
        {
            using (Brush b = new SolidBrush(sideColor))
            {
                // The rounded bar is a rectangle from y = 10 to Height - 10, capped by two 14 px
                // circles at the top and bottom. The bar spans x 2 to WidthArraw - 3.
                Point[] pt ={new Point(2, 10),
                                new Point(WidthArraw - 3, 10),
                                new Point(WidthArraw - 3, Height - 10),
                                new Point(2, Height - 10)
                    };
                g.FillPolygon(b, pt);
                // A 360-degree sweep fills the whole top circle. The bottom call fills only its
                // lower half, which rounds the bar's bottom end.
                g.FillPie(b, 2, 3, WidthArraw - 6, WidthArraw - 6, 180, 360);
                g.FillPie(b, 2, Height - WidthArraw + 3, WidthArraw - 6, WidthArraw - 6, 0, 180);
            }
            if (leftArrowImage != null)
                g.DrawImage(leftArrowImage, (WidthArraw - leftArrowImage.Width) / 2, (Height - leftArrowImage.Height) / 2, leftArrowImage.Width, leftArrowImage.Height);
        }

        //绘制右边的箭头
        private void drawRightArrow(Graphics g, Color sideColor)
        {
            using (Brush b = new SolidBrush(sideColor))
            {
                Point[] pt ={new Point(Width - 2, 10),
                                new Point(Width - WidthArraw + 3, 10),
                                new Point(Width - WidthArraw + 3, Height - 10),
                                new Point(Width - 2, Height - 10)
                    };
                g.FillPolygon(b, pt);
                g.FillPie(b, Width - WidthArraw + 3, 3, WidthArraw - 6, WidthArraw - 6, 180, 360);
                g.FillPie(b, Width - WidthArraw + 3, Height - WidthArraw + 3, WidthArraw - 6, WidthArraw - 6, 0, 180);
            }
            // The image is drawn at its own size, centred near x = Width - 9, which is the middle
            // of the right strip.
            if (rightArrowImage != null)
                g.DrawImage(rightArrowImage, Width - (WidthArraw / 2 - 1 + rightArrowImage.Width / 2), (Height - rightArrowImage.Height) / 2, rightArrowImage.Width, rightArrowImage.Height);
        }

        //绘制图片
        private void drawPics(Graphics g)
        {
            //设置显示图标的区域
            g.SetClip(showArea());
            // The clip region, set on the line above, hides tiles that are scrolled under the
            // arrow strips.
            int startX = _allmargin;
            if (_arrowsShown)
                startX += WidthArraw;
            else
            {
                // Without overflow, any scroll offset is discarded and the row is centred. For
                // example, (300 - 50 * 3) / 2 = 75.
                _allmargin = (Size.Width - (ImageSize.Width + WidthArraw - 6 + splitWidth) * Items.Count) / 2;
                startX = _allmargin;
            }
            StringFormat sf = new StringFormat();
            try
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                for (int i = 0; i < Items.Count; i++)
                {
                    // With split 4 this term is (18 / 2) - 7 = 2, so each tile begins 2 px into
                    // its slot.
                    int x = startX + (ImageSize.Width + WidthArraw - 6 + splitWidth) * i + (splitWidth + WidthArraw - 6) / 2 - (WidthArraw - 6) / 2;//每个图片绘制的偏移量
                    // Tiles are ImageSize plus 14 px in each dimension, which is 46x46 by default,
                    // and sit 2 px from the top.
                    int y = WidthArraw / 10;
                    int width = ImageSize.Width + WidthArraw - 6;//图片的宽
                    int height = ImageSize.Height + WidthArraw - 6;//图片高度

                    #region 背景图片处理
                    if (i == _selectedIndex && selectedImageBackground != null)
                        g.DrawImage(selectedImageBackground, x, y, width, height);
                    else if (imageBackground != null)
                        g.DrawImage(imageBackground, x, y, width, height);
                    #endregion

                    #region 图标文字处理
                    if (!string.IsNullOrEmpty(Items[i].Key))
                    {
                        // Using the 65 px example height, the caption starts at 2 + 46 + 2 = 50
                        // and is 65 - 32 - 20 = 13 px tall. The text is centred in that box.
                        var captionRect = new Rectangle(x, y + height + 2, width, this.Size.Height - this.ImageSize.Height - WidthArraw);
                        g.DrawString(Items[i].Key, this.Font, Brushes.Black, captionRect, sf);
                    }
                    #endregion

                    #region Image 处理
                    // The 7 px inset on each side makes the image exactly ImageSize. Every image
                    // is therefore scaled to the size of the largest one added.
                    if (Items[i].Image != null)
                        g.DrawImage(Items[i].Image, x + 3 + 4, y + 3 + 4, width - (3 + 4) * 2, height - (3 + 4) * 2);//画图片
                    #endregion
                }
            }
            finally
            {
                if (sf != null)
                    sf.Dispose();
            }
        }

        //资源释放
        protected override void Dispose(bool disposing)
        {
            // The Image properties and item images are never disposed here, so whoever supplies
            // them keeps ownership.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds one tile. Key is drawn as the caption when it is non-empty, Image is drawn inside
        /// the tile, and Tag is carried for callers without being read by the control.
        /// </summary>
        public class ImageItem
        {
            private Image image;
            private object tag;
            private string key;

            public Image Image
            {
                get
                {
                    return image;
                }
                set
                {
                    image = value;
                }
            }

            public object Tag
            {
                get
                {
                    return tag;
                }
                set
                {
                    tag = value;
                }
            }

            public String Key
            {
                get
                {
                    return key;
                }
                set
                {
                    key = value;
                }
            }
        }

        /// <summary>
        /// Suspends layout and resumes it without an immediate layout pass. It sets no properties,
        /// so all defaults come from the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // XImageListButton
            // 
            this.ResumeLayout(false);
        }
    }
}
