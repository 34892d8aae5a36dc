/*
 * Renders a notification popup from a NotifyWindowContent. A private copy of the content's
 * background bitmap is painted through an off-screen buffer in OnPaintBackground, then each
 * content element draws itself in OnPaint. Mouse input is routed to elements by hit-testing each
 * element's Rectangle. currentElement and each element's IsMouseOver flag carry hover state
 * between OnMouseMove, OnMouseDown, OnMouseUp, OnMouseClick and OnMouseLeave. Every mouse override
 * calls the base first, so the hover flag that NotifyWindowBase uses to hold the popup open stays
 * current. SetContent should run before Notify, since Notify's animation reads the RealWidth and
 * RealHeight that the background image sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melrovik.Client.Utils;
using Melrovik.Client.Controls;
using Melrovik.Client.Utils.Win32;
using Melrovik.Client.Utils.Sensmon;

namespace Melrovik.Client.BizControls.NotifyWindows
{
	/// <summary>
	/// Class <c>NotifyWindow</c> is a popup notification window that draws its content elements over a background bitmap
	/// and forwards mouse events to those elements.
	/// </summary>
    public class NotifyWindow :NotifyWindowBase
    {
        #region Private members

        /// <summary>
        /// Null is allowed here; every method that walks the element list checks for it first.
        /// </summary>
        private NotifyWindowContent notifyWindowContent;
        /// <summary>
        /// Private copy of the content's background, owned and disposed by this window; it supplies
        /// the window's size and, through MakeTransparent, its shape.
        /// </summary>
        protected Bitmap backgroundImage;
		/// <summary>
		/// Element that last received OnMouseOver; OnMouseMove sends it OnMouseOut when another
		/// element is entered, and OnMouseClick sends clicks only to it.
		/// </summary>
		protected INotifyWindowElement currentElement;
        private Object[] paramsData;
        /// <summary>
        /// Enabled only while a NotifyWindowImageButton is hovered, showing the text held in tip.
        /// </summary>
        ToolTip toolTip = new ToolTip();
        string tip = string.Empty ;
        #endregion

        /// <summary>
        /// For derived windows that supply their content later through SetContent.
        /// </summary>
        protected NotifyWindow()
        {

        }

        #region Public members

        public NotifyWindow(NotifyWindowContent content)
        {
            SetContent(content);
        }

        public string TipText
        {
            get { return this.tip; }
            set { this.tip = value; }
        }

        public INotifyWindowElement CurrentElement
        {
            get { return currentElement; }
            set { currentElement = value; }
        }

        public Object[] ParamsData
        {
            get { return paramsData; }
            set { paramsData = value; }
        }


        #endregion

        #region Support methods

        protected void SetContent(NotifyWindowContent configuration)
        {
            notifyWindowContent = configuration;
            if (notifyWindowContent != null)
            {
                // Content without a background image leaves the current bitmap and window size
                // unchanged.
                if (configuration.BackgroundImage != null)
                {
                    SetBackgroundImage(configuration.BackgroundImage);
                }
            }
        }
        


        protected void SetBackgroundImage(Image image)
        {
            if (backgroundImage != null)
            {
                backgroundImage.Dispose();
            }
            // Copied so the content's image is never shared with this window, which disposes its
            // own bitmap on replacement and in Dispose.
            backgroundImage = new Bitmap(image);
            if (image != null)
            {
                // Shifts left by the width change so the right edge stays put, e.g. Width 201 with
                // a 250 px image moves X left by 49.
                Location = new Point(Location.X - (backgroundImage.Width - Width), Location.Y);
            }
            // RealWidth and RealHeight are what NotifyWindowBase animates toward, so the popup
            // takes the image's size.
            Width = RealWidth = backgroundImage.Width;
            Height = RealHeight = backgroundImage.Height;
            
        }

        protected void DrawElements(Graphics g)
        {
            if (notifyWindowContent != null && notifyWindowContent.Elements != null)
            {
                // Elements draw in list order, so later ones paint over earlier ones.
                foreach (INotifyWindowElement element in notifyWindowContent.Elements)
                {
                    element.Draw(g);
                }
            }
        }

		#endregion

		#region Event hadling

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawElements(e.Graphics);
		}

        protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.PageUnit = GraphicsUnit.Pixel;
            
            //create an off screen buffer so that all drawing can be done at once, avoiding flickering

            Graphics graphics;
			// Sized to the full RealWidth by RealHeight, so during the slide-in only the part
			// fitting the current height is visible; a new buffer is created and disposed on every
			// paint.
			Bitmap bitmapOffScreen = new Bitmap(RealWidth, RealHeight);
            
            graphics = Graphics.FromImage(bitmapOffScreen);
            
            if (backgroundImage != null)
            {
                graphics.DrawImage(backgroundImage, 0, 0,backgroundImage.Width, backgroundImage.Height);
            }

            g.DrawImage(bitmapOffScreen, 0, 0);
            graphics.Dispose();
            bitmapOffScreen.Dispose();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Refresh repaints at once rather than queuing an invalidation.
            this.Refresh();
        }

		protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
			// Any element still flagged as hovered gets OnMouseOut, since no further move event
			// reaches it once the cursor has left the window.
			if (notifyWindowContent != null && notifyWindowContent.Elements != null)
            {
                NotifyWindowEventArgs notifyWindowEventArgs;
                foreach (INotifyWindowElement element in notifyWindowContent.Elements)
                {
                    if (element.IsMouseOver)
                    {
                        notifyWindowEventArgs = new NotifyWindowEventArgs(this, element);
                        element.OnMouseOut(notifyWindowEventArgs);
                    }
                }
			}

			this.Refresh();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool refreshFlag = false;
			bool isSomeInterestWithin = false;
			if (notifyWindowContent != null)
            {
				if (notifyWindowContent.Elements != null)
				{
					foreach (INotifyWindowElement element in notifyWindowContent.Elements)
					{
						// Every element whose Rectangle contains the cursor counts as hit, so with
						// overlapping elements each newly entered one gets OnMouseOver and
						// currentElement ends as the last of them in list order.
						if (element.Rectangle.Contains(new Point(e.X, e.Y)))
						{
							isSomeInterestWithin = true;
                            // Only a transition into an element does work; moves inside an already
                            // hovered element change nothing and cause no repaint.
                            if (!element.IsMouseOver)
                            {

                                // The tooltip is attached to the whole window, so it is switched
                                // on for NotifyWindowImageButton elements and off for any other
                                // element.
                                if(element is NotifyWindowImageButton)
                                {
                                    toolTip.ShowAlways = true;
                                    toolTip.Active = true;
                                    toolTip.SetToolTip(this, tip);
                                }
                                else
                                {
                                    toolTip.Active = false;
                                }

                                if (currentElement != null && currentElement.IsMouseOver)
                                {
                                    NotifyWindowEventArgs notifyWindowEventArgsTemp = new NotifyWindowEventArgs(this, currentElement);
                                    currentElement.OnMouseOut(notifyWindowEventArgsTemp);
                                }
                                NotifyWindowEventArgs notifyWindowEventArgs = new NotifyWindowEventArgs(this, element);
                                element.OnMouseOver(notifyWindowEventArgs);
                                currentElement = element;
								Cursor = element.Clickable ? Cursors.Hand : Cursors.Default;
								refreshFlag = true;
                            }
						}
					}
				}
				
				// Cursor is over no element: drop the tooltip, the hand cursor and the hover state
				// of currentElement.
				if (!isSomeInterestWithin)
				{
                    toolTip.Active = false;
					Cursor = Cursors.Default;
                    if (currentElement != null && currentElement.IsMouseOver)
                    {
                        NotifyWindowEventArgs notifyWindowEventArgs = new NotifyWindowEventArgs(this, currentElement);
                        currentElement.OnMouseOut(notifyWindowEventArgs);
                        refreshFlag = true;
                    }
                }
            }
            // Refreshing only on a change avoids a full repaint for every mouse move.
            if (refreshFlag)
            {
                this.Refresh();
            }
			
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (notifyWindowContent != null && notifyWindowContent.Elements != null)
            {
                foreach (INotifyWindowElement element in notifyWindowContent.Elements)
                {
                    // The first element still flagged as hovered takes the press, and break keeps
                    // it to that one element.
                    if (element.IsMouseOver)
                    {
                        // Invalidate only queues a repaint of that area, so it normally runs after
                        // the element's handler has updated its state.
                        Invalidate(element.Rectangle);
                        NotifyWindowEventArgs notifyWindowEventArgs = new NotifyWindowEventArgs(this, element);
                        element.OnMouseDown(notifyWindowEventArgs);
                        break;
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (notifyWindowContent != null && notifyWindowContent.Elements != null)
            {
                foreach (INotifyWindowElement element in notifyWindowContent.Elements)
                {
                    if (element.IsMouseOver)
                    {
                        Invalidate(element.Rectangle);
                        NotifyWindowEventArgs notifyWindowEventArgs = new NotifyWindowEventArgs(this, element);
                        element.OnMouseUp(notifyWindowEventArgs);
                        break;
                    }
                }
            }
        }

		protected override void OnMouseClick(MouseEventArgs e)
		{
            base.OnMouseClick(e);
			// A click goes only to currentElement, and only while its IsMouseOver flag is still
			// set and it is Clickable.
			if (currentElement != null && currentElement.IsMouseOver && currentElement.Clickable)
			{
				NotifyWindowEventArgs notifyWindowEventArgs = new NotifyWindowEventArgs(this, currentElement);
				currentElement.OnClick(notifyWindowEventArgs);
			}
		}

        #endregion

        /// <summary>
        /// Releases the tooltip and the bitmap copy this window owns; the content's own images are
        /// left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                toolTip.Dispose();
                if (backgroundImage != null)
                {
                    backgroundImage.Dispose();
                }
            }
        }

        public void MakeTransparent(Color transparencyColor)
        {
            if (backgroundImage != null)
            {
                // Shapes the window from backgroundImage, so call it after the background is set
                // and again after it changes, because SetBackgroundImage does not update Region.
                Region = BitmapToRegion.Convert(backgroundImage, transparencyColor);
            }
        }
    }

}
