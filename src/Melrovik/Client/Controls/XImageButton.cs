/*
 * Shows one of several stored images in a PictureBox according to mouse state: the background
 * image when idle or after the mouse leaves, the hover image while hovering and after a release,
 * and the down image while pressed, falling back to the hover image when no down image is set. The
 * BackgroundImage property hides the inherited one of the same name and keeps the displayed Image
 * in step only while the control is idle. The disable image is held and exposed through its own
 * property.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Melrovik.Client.Controls
{
    public class XImageButton : PictureBox
    {
        #region fields
        /// <summary>
        /// 背景图
        /// </summary>
        private Image backgroundImage;

        /// <summary>
        /// 鼠标停在上面
        /// </summary>
        private Image hoverImage;

        /// <summary>
        /// 鼠标按下时
        /// </summary>
        private Image downImage;

        /// <summary>
        /// 禁用时的状态
        /// </summary>
        private Image disableImage;
        #endregion

        #region property 
        /// <summary>
        /// 背景图
        /// </summary>
        public Image BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
            set
            {
                // Replace the shown image only if it is the current background, so a background
                // set during hover or press does not cut that state short; at first both are null,
                // so the first assignment is displayed at once.
                if (this.Image == backgroundImage)
                {
                    this.Image = value;
                }
                backgroundImage = value;
            }
        }

        /// <summary>
        /// 鼠标停在控件上时的背景图
        /// </summary>
        public Image BackgroundImageHover
        {
            get
            {
                return hoverImage;
            }
            set
            {
                hoverImage = value;
            }
        }

        /// <summary>
        /// 禁用状态的背景图
        /// </summary>
        public Image BackgroundImageDisable
        {
            get { return this.disableImage; }
            set { this.disableImage = value; }
        }

        /// <summary>
        /// 鼠标按下去时的背景图
        /// </summary>
        public Image BackgroundImageDown
        {
            get
            {
                return downImage;
            }
            set
            {
                downImage = value;
            }
        }
        #endregion

        #region contructure
        /// <summary>
        /// 构造函数
        /// </summary>
        public XImageButton()
        {
            // backgroundImage is still null here, so the control stays blank until BackgroundImage
            // is set.
            this.Image = this.backgroundImage;
            this.SizeMode = PictureBoxSizeMode.CenterImage;
        }
        #endregion

        #region override

        /// <summary>
        /// 鼠标按下时处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Image = this.downImage;
            // A null down image falls back to the hover image; if both are null the control shows
            // nothing while pressed.
            if (this.Image == null)
            {
                this.Image = this.hoverImage;
            }
        }

        /// <summary>
        /// 鼠标松开时处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Image = this.hoverImage;
        }

        /// <summary>
        /// 鼠标停在控件上处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            this.Image = this.hoverImage;
        }

        /// <summary>
        /// 鼠标离开时处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.Image = this.backgroundImage;
        }
        #endregion

    }
}
