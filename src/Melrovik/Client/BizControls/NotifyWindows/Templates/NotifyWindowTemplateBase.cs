/*
 * Base for notification windows whose look comes from the shared NotifyWindowStyle. InitContent
 * builds a content panel from the style's body image and adds a caption image and a close button.
 * It then lets the subclass add its own elements through CreateContent and installs the content.
 * The constructor subscribes to the style's StyleChanged event so each change rebuilds the window,
 * and Dispose removes that subscription.
 */
using System;
using System.Drawing;

namespace Melrovik.Client.BizControls.NotifyWindows.Templates
{
    public abstract class NotifyWindowTemplateBase : NotifyWindow
    {
        protected Image captionImage;

        protected string title = "";

        Image backgroundImageNotify;
        public Image BackgroundImageNotify
        {
            get { return backgroundImageNotify; }
            set { backgroundImageNotify = value; }
        }

        NotifyWindowContent content;
        NotifyWindowImage captionLabel;
        NotifyWindowImageButton closeButton;

        public NotifyWindowTemplateBase()
            : base()
        {
            Style.StyleChanged += new EventHandler(Style_StyleChanged);
        }

        void Style_StyleChanged(object sender, EventArgs e)
        {
            // After the content is rebuilt, a visible window is moved so its bottom edge stays at
            // startPosition.Y, while a hidden one gets its earlier height back.
            int oldHeight = this.Height;

            InitContent();

            if (popupState == PopupStates.Visible)
                MoveWindow(Left, startPosition.Y - Height, Width, Height);
            else
                this.Height = oldHeight;

            Invalidate();
        }

        public static NotifyWindowStyle Style
        {
            get { return NotifyWindowStyle.Instance; }
        }

        protected void InitContent()
        {
            content = new NotifyWindowContent();
            content.BackgroundImage = Style.Image;
            content.Rectangle = new Rectangle(Style.Left,
                Style.Top, Style.ImageWidth, Style.ImageHeight);

            captionImage = Style.CaptionImage;
            Rectangle labelRect = new Rectangle(Style.CaptionX, Style.CaptionY,
                captionImage.Width, captionImage.Height);
            captionLabel = new NotifyWindowImage(labelRect, captionImage);
            content.Elements.Add(captionLabel);

            Bitmap closeImage = Style.CloseImage;
            // This changes the style's shared close bitmap in place, not a copy.
            closeImage.MakeTransparent(Style.TransparentColor);
            // The close bitmap is taken as three equal-width frames, so the button is one third of
            // its width, set Style.Right pixels in from the body's right edge: a 45-wide image on
            // a 300-wide body with Right 5 gives x = 300 - 5 - 15 = 280 and width 15.
            Rectangle closeButtonRect = new Rectangle(
                content.BackgroundImage.Width - Style.Right 
                    - closeImage.Width / 3,
                Style.Bottom,
                closeImage.Width / 3,
                closeImage.Height);
            
            closeButton = new NotifyWindowImageButton(closeImage, closeButtonRect);
            closeButton.Click += new NotifyWindowEventHandler(closeButton_Click);
            content.Elements.Add(closeButton);

            this.Text = title;

            CreateContent(content);
            SetContent(content);

            MakeTransparent(Style.TransparentColor);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            MakeTransparent(Style.TransparentColor);
        }

        void closeButton_Click(object sender, NotifyWindowEventArgs e)
        {
            // Hides the window carried in the event arguments.
            e.NotifyWindow.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The style is a static singleton, so without this its event would keep the window
            // reachable and keep calling it.
            Style.StyleChanged -= new EventHandler(Style_StyleChanged);
        }

        protected abstract void CreateContent(NotifyWindowContent content);
    }
}
