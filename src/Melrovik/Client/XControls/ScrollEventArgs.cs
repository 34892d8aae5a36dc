using System;

namespace Melrovik.Client.XControls
{
    /// <summary>
    /// Scroll Button事件参数
    /// </summary>
    public class ScrollEventArgs : EventArgs
    {
        /// <summary>
        /// 滚动方向
        /// </summary>
        ScrollDirection m_direction;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ScrollEventArgs() :
            this(ScrollDirection.Right) { }

        /// <summary>
        /// 默认构造函数，允许提供滚动方向
        /// </summary>
        /// <param name="direction"></param>
        public ScrollEventArgs(ScrollDirection direction)
        {
            m_direction = direction;
        }
        /// <summary>
        /// 滚动方向
        /// </summary>
        public ScrollDirection Direction
        {
            get { return m_direction; }
        }
    }
}
