using System;
using System.Drawing;

namespace Melrovik.Client.BizControls.NotifyWindows
{
    public class NotifyWindowImage : INotifyWindowElement, IDisposable
    {
        #region Private members

        #region Whole points delegates
        private bool isMouseOver;
        private bool isClickable;
        private Rectangle rectangle, realRectangle;
        private Image image;


		private event NotifyWindowEventHandler ClickEventHandler;
		private event NotifyWindowEventHandler MouseOverEventHandler;
		private event NotifyWindowEventHandler MouseDownEventHandler;
		private event NotifyWindowEventHandler MouseOutEventHandler;
		private event NotifyWindowEventHandler MouseUpEventHandler;

        #endregion
        #endregion


        public NotifyWindowImage(Rectangle rectangle, Image image)
        {
            this.rectangle = rectangle;
            this.image = image;
        }

        #region Public members
		/// <summary>
		/// Used for resizing images of notifywindown instance
		/// </summary>
		/// <param name="rectangle">Size of area for drawing</param>
		/// <param name="image">The image to draw</param>
        public void UpdateStyle(Rectangle rectangle, Image image)
        {
            this.rectangle = rectangle;
            this.image = image;
        }

        #region Events

        /// <summary>
        /// Event fired when the mouse is clicked on the toast window
        /// </summary>
        public event NotifyWindowEventHandler Click
        {
            add { ClickEventHandler += value; }
            remove { ClickEventHandler -= value; }
        }

        /// <summary>
        /// Event fired when the mouse is passed over the toast window
        /// </summary>
        public event NotifyWindowEventHandler MouseOver
        {
			add { MouseOverEventHandler += value; }
			remove { MouseOverEventHandler -= value; }
        }

        /// <summary>
        /// Event fired when the mouse is pressed down on the toast window
        /// </summary>
        public event NotifyWindowEventHandler MouseDown
        {
			add { MouseDownEventHandler += value; }
            remove { MouseDownEventHandler -= value; }
        }

        /// <summary>
        /// Event fired when the mouse is moved away from the toast window
        /// </summary>
        public event NotifyWindowEventHandler MouseOut
        {
			add { MouseOutEventHandler += value; }
			remove { MouseOutEventHandler -= value; }
        }

        /// <summary>
        /// Event fired when the mouse is released on the toast window
        /// </summary>
        public event NotifyWindowEventHandler MouseUp
        {
			add { MouseUpEventHandler += value; }
			remove { MouseUpEventHandler -= value; }
        }
        #endregion

        public void OnClick(NotifyWindowEventArgs e)
        {
            if (ClickEventHandler != null)
            {
                ClickEventHandler(this, e);
            }

        }

        public void OnMouseOver(NotifyWindowEventArgs e)
        {
            IsMouseOver = true;
            if (MouseOverEventHandler != null)
            {
                MouseOverEventHandler(this, e);
            }
        }

        public void OnMouseDown(NotifyWindowEventArgs e)
        {
            IsMouseOver = true;

            if (MouseDownEventHandler != null)
            {
                MouseDownEventHandler(this, e);
            }
        }

        public void OnMouseOut(NotifyWindowEventArgs e)
        {
            IsMouseOver = false;
            if (MouseOutEventHandler != null)
            {
                MouseOutEventHandler(this, e);
            }
        }

        public void OnMouseUp(NotifyWindowEventArgs e)
        {
            IsMouseOver = false;
            if (MouseUpEventHandler != null)
            {
                MouseUpEventHandler(this, e);
            }
        }

        /// <summary>
        /// To implement the dispose method of interface
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Calculates the real rectangle of the image, limited to the element rectangle.
        /// </summary>

        protected void CalculateRectangles()
        {
            if (image != null)
            {
                int imageWidth = Image.Width;
                int imageHeigth = Image.Height;

                // if image width / height exceeds the rectangle dimensions, set it to the maximum.

                if (imageWidth > Rectangle.Width)
                {
                    imageWidth = Rectangle.Width;
                }

                if (imageHeigth > Rectangle.Height)
                {
                    imageHeigth = Rectangle.Height;
                }

                RealRectangle = new Rectangle
                    (
                        Rectangle.X ,
                        Rectangle.Y ,
                        imageWidth ,
                        imageHeigth 
                    );
            }
        }

        #region Draw
        /// <summary>
        /// Method to draw the image
        /// </summary>
        /// <param name="g"></param>
        public void Draw(Graphics g)
        {
            if (image != null)
            {
                CalculateRectangles();
                g.DrawImage(Image, RealRectangle);
            }
        }
        #endregion

        #endregion

        #region Properties

        public bool IsMouseOver
        {
            get { return isMouseOver; }
            set { isMouseOver = value; }
        }

        public Rectangle Rectangle
        {
            get { return rectangle; }
            set { rectangle = value; }
        }

        public Rectangle RealRectangle
        {
            get { return realRectangle; }
            set { realRectangle = value; }
        }

        public bool Clickable
        {
            get { return isClickable; }
            set { isClickable = value; }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; }
        }
        #endregion
    }
}
