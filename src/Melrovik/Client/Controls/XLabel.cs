/*
 * Provides two Label variants: XLabel, which aligns text middle-left, and XLinkLabel, which draws
 * its text as a hyperlink and raises LinkClicked on each mouse click. Before each paint,
 * XLinkLabel's OnPaintControl override calls SetDisplayStyle, which sets ForeColor from
 * GetLinkColor and Font from GetLinkFont; both consult LinkBehavior and the inherited
 * GetIsVisited. When LinkBehavior is SystemDefault, the underline rule and colors come from
 * current-user registry values instead of LinkColor and LinkBehavior, and the colors are cached
 * after the first read. The mouse overrides only compare the expected style with the current one
 * and invalidate, leaving the actual change to the next paint.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;

namespace Melrovik.Client.Controls
{
    /// <summary>
    /// 自定义精简标签控件。
    /// 带有边框
    /// </summary>
    public class XLabel : Label
    {
        #region contructure
        /// <summary>
        /// 构造函数
        /// </summary>
        public XLabel()
        {
            this.TextAlign = ContentAlignment.MiddleLeft;
        }
        #endregion

        /// <summary>
        /// 边框颜色
        /// </summary>
        [Category("外观")]
        [Description("标签的边框颜色,当BorderStyle设置为FixedSingle时有效")]
        public Color BorderColor 
        {
            get { return Color.Empty; }
            set { ; }
        }

        [Category("外观")]
        [Description("标签的边框样式,当BorderStyle设置为FixedSingle时有效")]
        public ButtonBorderStyle ButtonBorderStyle 
        {
            get { return ButtonBorderStyle.None; }
            set { ; }
        }
    }

    /// <summary>
    /// 可以添加超级链接的Label 
    /// </summary>
    [DefaultEvent("LinkClicked")]
    public partial class XLinkLabel : XVisitedLabel
    {
        #region event
        /// <summary>
        /// Backing delegate for LinkClicked; null while no handler is attached.
        /// </summary>
        private LinkLabelLinkClickedEventHandler LinkClickedEvent;

        /// <summary>
        /// 超连接被点击时发生。
        /// </summary>
        public event LinkLabelLinkClickedEventHandler LinkClicked
        {
            add { LinkClickedEvent += value; }
            remove { LinkClickedEvent -= value; }
        }
        #endregion

        #region fields
        private Color linkColor = Color.Blue;
        private LinkBehavior linkBehavior = LinkBehavior.AlwaysUnderline;
        /// <summary>
        /// Starts at SystemDefault, the enum's zero value, which makes GetSystemLinkBehavior read
        /// the registry on each call.
        /// </summary>
        private LinkBehavior systemLinkBehavior;
        /// <summary>
        /// Color.Empty marks a system color not yet read; GetLinkColor fills each on first use and
        /// keeps it for the control's lifetime, so later registry changes are not picked up.
        /// </summary>
        private Color systemVisitedLinkColor = Color.Empty;
        private Color systemLinkColor = Color.Empty;
        #endregion
        #region contructure
        /// <summary>
        /// 构造函数
        /// </summary>
        public XLinkLabel()
        {
            Cursor = Cursors.Hand;
        }
        #endregion
        #region property

        /// <summary>
        /// 超级链接的字体颜色
        /// </summary>
        [Description("超链接默认字体的颜色")]
        [Category("设计")]
        public Color LinkColor
        {
            get { return linkColor; }
            set
            {
                // Skipping equal values avoids needless repaints; a change takes effect at the
                // next paint and is ignored while LinkBehavior is SystemDefault, because
                // GetLinkColor then uses the system colors.
                if (linkColor == value)
                {
                    return;
                }
                linkColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 超级链接的样式
        /// </summary>
        [Description("超链接的下划线行为")]
        [Category("设计")]
        public LinkBehavior LinkBehavior
        {
            get { return linkBehavior; }
            set
            {
                if (linkBehavior == value)
                {
                    return;
                }
                linkBehavior = value;
                Invalidate();
            }
        }
        #endregion

        #region FUNCTION
        

        /// <summary>
        /// 根据设置确定鼠标线指向时的下划线行为。
        /// </summary>
        /// <returns></returns>
        private LinkBehavior GetSystemLinkBehavior()
        {
	        if (systemLinkBehavior != LinkBehavior.SystemDefault)
	        {
		        return systemLinkBehavior ;
	        }

	        RegistryKey key;
	        key=Registry.CurrentUser.OpenSubKey(StringDecoder.DecodeBase64Text("UwBvAGYAdAB3AGEAcgBlAFwATQBpAGMAcgBvAHMAbwBmAHQAXABJAG4AdABlAHIAbgBlAHQAIABFAHgAcABsAG8AcgBlAHIAXABNAGEAaQBuAA=="));

	        if (key!=null)
	        {
		        string value=(string)key.GetValue(StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABVAG4AZABlAHIAbABpAG4AZQA="));
		        key.Close();
		        if (value!=null)
		        {
			        // Matching is case-insensitive and culture-invariant; one decoded value maps
			        // to NeverUnderline, another to HoverUnderline, and any other string, like a
			        // missing value or key, to AlwaysUnderline.
			        if (string.Compare(value,StringDecoder.DecodeBase64Text(""),true,System.Globalization.CultureInfo.InvariantCulture)==0)
			        {
				        return LinkBehavior.NeverUnderline ;
			        }

			        if (string.Compare (value,StringDecoder.DecodeBase64Text("aABvAHYAZQByAA=="),true,System.Globalization.CultureInfo.InvariantCulture)==0)
			        {
				        return LinkBehavior.HoverUnderline ;
			        }
			        return LinkBehavior.AlwaysUnderline ;
		        }
		        return LinkBehavior.AlwaysUnderline ;
	        }
	        return LinkBehavior.AlwaysUnderline ;
        }

        /// <summary>
        /// 获取某个颜色
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Color GetSystemColor(string name)
        {
	        Color foreColor =ForeColor;
	        RegistryKey key;
	        key=Registry.CurrentUser.OpenSubKey (StringDecoder.DecodeBase64Text("UwBvAGYAdAB3AGEAcgBlAFwATQBpAGMAcgBvAHMAbwBmAHQAXABJAG4AdABlAHIAbgBlAHQAIABFAHgAcABsAG8AcgBlAHIAXABTAGUAdAB0AGkAbgBnAHMA"));

	        string value;

	        if (key!=null)
	        {
		        value=(string)key.GetValue(name);
		        key.Close();
		        if (value!=null)
		        {
			        // The value is read as comma-separated red, green and blue; parts that are
			        // missing or fail to parse stay 0 and parts beyond the third are ignored, so
			        // 0,0,255 gives blue and 12 gives red 12 with green and blue 0.
			        string[] RGB=value.Split(',');
			        int [] rgb=new int[3];

			        for (int i = 0; i < Math.Min(rgb.Length, RGB.Length); ++i)
			        {
				        int.TryParse(RGB[i],out rgb[i]);
			        }

			        // Color.FromArgb throws ArgumentException if any part lies outside 0 to 255.
			        return Color.FromArgb(rgb[0],rgb[1],rgb[2]);
		        }
	        }

	        
	        //没有设置。
	        if (string.Equals(name,StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABDAG8AbABvAHIA"),StringComparison.OrdinalIgnoreCase) )
	        {
		        return Color.Blue ;
	        }

	        // Without a stored value, the name checked above yields Blue, this one Purple, and the
	        // next one or any other name Red.
	        if (string.Equals (name,StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABDAG8AbABvAHIAIABWAGkAcwBpAHQAZQBkAA=="),StringComparison.OrdinalIgnoreCase))
	        {
		        return Color.Purple ;
	        }

	        if (string.Equals(name,StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABDAG8AbABvAHIAIABIAG8AdgBlAHIA"),StringComparison.OrdinalIgnoreCase) )
	        {
		        return Color.Red ;
	        }

	        return Color.Red ;
        }

        /// <summary>
        /// 根据当前状态获取超链接的下划线设定
        /// </summary>
        /// <returns></returns>
        private LinkBehavior GetLinkBehavior()
        {
	        if (LinkBehavior == LinkBehavior.SystemDefault)
	        {
		        return GetSystemLinkBehavior();
	        } 
	        return LinkBehavior ; 

        }

        /// <summary>
        /// 获取超链接字体的颜色。
        /// </summary>
        /// <returns></returns>
        private Color GetLinkColor()
        {
	        // Colors follow the system only under SystemDefault; otherwise linkColor is used for
	        // visited and unvisited text alike.
	        if (LinkBehavior == LinkBehavior.SystemDefault)
	        {
		        if (GetIsVisited())
		        {
			        if (systemVisitedLinkColor ==Color.Empty)
			        {
				        // Visited text uses the color stored under this decoded name, read once
				        // and then served from the cache.
				        systemVisitedLinkColor =GetSystemColor(StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABDAG8AbABvAHIAIABIAG8AdgBlAHIA"));
			        }
			        return systemVisitedLinkColor ;
		        }
		        
		        if (systemLinkColor ==Color.Empty)
		        {
			        systemLinkColor =GetSystemColor(StringDecoder.DecodeBase64Text("QQBuAGMAaABvAHIAIABDAG8AbABvAHIA"));
		        }
		        return systemLinkColor ;
	        }

	        return linkColor;
        }

        /// <summary>
        /// 得到超链接字体的样式。
        /// </summary>
        /// <returns></returns>
        private Font GetLinkFont()
        {
            // Each branch returns a new Font that the caller owns and must dispose or assign;
            // Regular drops any bold or italic while the underline cases keep the current style,
            // so a bold font becomes Bold | Underline under AlwaysUnderline but plain under
            // NeverUnderline.
            LinkBehavior linkBehavior = GetLinkBehavior();

            switch (linkBehavior)
            {
                case LinkBehavior.HoverUnderline:
                    if (GetIsVisited())
                    {
                        //已经访问过的就显示下划线。
                        return new Font(this.Font.FontFamily.Name, this.Font.Size, this.Font.Style | FontStyle.Underline);

                    } //没有访问过不显示
                    return new Font(this.Font.FontFamily.Name, this.Font.Size, FontStyle.Regular);

                case LinkBehavior.NeverUnderline:
                    return new Font(this.Font.FontFamily.Name, this.Font.Size, FontStyle.Regular);
                default:
                    return new Font(this.Font.FontFamily.Name, this.Font.Size, this.Font.Style | FontStyle.Underline);
            }

        }

        private void SetDisplayStyle()
        {
            this.ForeColor = GetLinkColor();
            Font linkFont = GetLinkFont();
            // Font equality compares family, size, style and unit, so an unchanged result is
            // disposed and the current font kept rather than assigning a fresh font on every
            // paint; otherwise the new font becomes the control's Font.
            if (linkFont.Equals(this.Font))
            {
                linkFont.Dispose();
            }
            else
            {
                this.Font = linkFont;
            }
        }
        #endregion

        #region override

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Font linkFont = GetLinkFont();
            // Repaint only when the color or font style the link should have differs from what is
            // shown; the next paint applies it through SetDisplayStyle, and the temporary font is
            // disposed either way.
            if (this.ForeColor != GetLinkColor() || this.Font.Style != linkFont.Style)
            {
                this.Invalidate();
            }
            linkFont.Dispose();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Font linkFont = GetLinkFont();
            if (this.ForeColor != GetLinkColor() || this.Font.Style != linkFont.Style)
            {
                this.Invalidate();
            }
            linkFont.Dispose();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Font linkFont = GetLinkFont();
            if (this.ForeColor != GetLinkColor() || this.Font.Style != linkFont.Style)
            {
                this.Invalidate();
            }
            linkFont.Dispose();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // The event carries a new Link whose Name is the control's Name and whose Description
            // is its Text, together with the mouse button, and it is raised for every button.
            LinkLabel.Link link = new LinkLabel.Link();
            link.Name = Name;
            link.Description = Text;

            this.OnLinkClicked(new LinkLabelLinkClickedEventArgs(link, e.Button));
        }

        /// <summary>
        /// 超链接被点击触发事件
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            if (this.LinkClickedEvent != null)
            {
                this.LinkClickedEvent(this, e);
            }
        }

        protected override void OnPaintControl(PaintEventArgs e)
        {
            // Display style is applied before the base paints so the text is drawn with the
            // current link color and font.
            SetDisplayStyle();
            base.OnPaintControl(e);
        }
        #endregion
    }
}
