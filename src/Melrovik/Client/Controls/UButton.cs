using System;
using System.Windows.Forms;
using System.Drawing;

namespace Melrovik.Client.Controls
{
    /// <summary>
    ///Сonnectors to keys of Button class
    /// </summary>
    public class UButton : Button
    {
        /// <summary>
        /// 0 is at rest, 1 is hovered, 2 is pressed.
        /// </summary>
        int xMouseState; //uses for detecting state

        Image normalBackgroundImage;//images in different states
        Image hoverBackgroundImage;
        Image pushedBackgroundImage;
        Image disabledBackgroundImage;

        //Constructor
        public UButton()
            : base()
        {

        }

        static UButton()
        {

        }

        public Image NormalBackgroundImage//Gets or sets the background image
        {
            get
            {
                return normalBackgroundImage;
            }

            set
            {
                normalBackgroundImage = value;
            }
        }

        public Image HoverBackgroundImage//Gets or sets the background image when the cursor is designates the button
        {
            get
            {
                return hoverBackgroundImage;
            }

            set
            {
                hoverBackgroundImage = value;
            }
        }

        public Image PushedBackgroundImage//Gets or sets the image when the button is down
        {
            get
            {
                return pushedBackgroundImage;
            }

            set
            {
                pushedBackgroundImage = value;
            }
        }

        public Image DisabledBackgroundImage//Gets or sets the image when the button is disabled
        {
            get
            {
                return disabledBackgroundImage;
            }

            set
            {
                disabledBackgroundImage = value;
            }
        }

        public override Image BackgroundImage
        {
            get
            {
                Image bg = null;


                // A disabled button ignores the mouse state and shows only the disabled picture.
                if (Enabled)
                {
                    // Values other than 0, 1 and 2 leave bg null, so the plain background is
                    // shown.
                    switch (xMouseState)
                    {
                        case 0:

                            bg = normalBackgroundImage;
                            break;

                        case 1:

                            bg = hoverBackgroundImage;
                            break;

                        case 2:

                            bg = pushedBackgroundImage;
                            break;

                    }
                }
                else
                {
                    bg = disabledBackgroundImage;
                }

                // With no picture for the current state, the image set through the BackgroundImage
                // setter is used instead.
                if (bg == null)
                {
                    return base.BackgroundImage;
                }
                else
                {
                    return bg;
                }

            }

            set
            {
                base.BackgroundImage = value;
            }
        }

        //When the cursor enters contol area
        protected override void OnMouseEnter(EventArgs e)
        {
            // The state is set before the base call, so anything that call raises already sees the
            // new state.
            xMouseState = 1;
            base.OnMouseEnter(e);
        }

        //When the cursor leaves contol area
        protected override void OnMouseLeave(EventArgs e)
        {
            xMouseState = 0;
            base.OnMouseLeave(e);
        }

        //When the left mouse clicked
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // Any mouse button sets the pressed state, not only the left one.
            xMouseState = 2;
            base.OnMouseDown(mevent);
        }

        //When left mouse button released
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // Releasing inside the button returns it to hover, and releasing outside returns it to
            // rest.
            if (ClientRectangle.Contains(mevent.X, mevent.Y))
            {
                xMouseState = 1;
            }
            else
            {
                xMouseState = 0;
            }

            base.OnMouseUp(mevent);
        }

        //When gets focused
        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);

            if (ContainsFocus)
            {
                // The frame sits 3 pixels inside each edge: a 40 by 20 button gets a frame at 3,3
                // sized 34 by 14.
                ControlPaint.DrawFocusRectangle(pevent.Graphics, new Rectangle(3, 3, Width - 6, Height - 6));
            }
        }

        protected override bool ShowFocusCues
        {
            get
            {

                // Returning false stops the base drawing its own focus cue, so only the frame
                // above is drawn.
                return false;
            }
        }

    }
}
