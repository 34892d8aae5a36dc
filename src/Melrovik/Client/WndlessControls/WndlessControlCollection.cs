/*
 * Keeps an ordered list of windowless child controls for one host Control and turns additions,
 * removals and clears into repaint requests on that host. Each change passes a rectangle to
 * Invalidate, which merges it into a pending dirty area. DoInvalidateRect forwards that area to
 * the host only while no suspension is active. Pairing SuspendInvalidate with ResumeInvalidate
 * lets a batch of changes end in one repaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace Melrovik.Client.WndlessControls
{
    public class WndlessControlCollection : ICollection<WndlessControl>
    {
        List<WndlessControl> list = null;
        Control owner = null;
        WndlessInvalidateHelper ctrlInvalidateObj = null;
        /// <summary>
        /// Pending dirty area that accumulates until it is forwarded to the owner; Empty means
        /// nothing is pending.
        /// </summary>
        Rectangle invalidateRect = Rectangle.Empty;
        /// <summary>
        /// Depth of nested SuspendInvalidate calls; repaints are forwarded only when this is zero.
        /// </summary>
        volatile int invalidateCount = 0;

        public WndlessControlCollection(Control owner)
        {
            this.owner = owner;

            this.list = new List<WndlessControl>();
            ctrlInvalidateObj = new WndlessInvalidateHelper(this);
        }

        /// <summary>
        /// 按索引取得子控件
        /// </summary>
        public WndlessControl this[int index]
        {
            get { return this.list[index]; }
        }

        public Control OwnerControl
        {
            get
            {
                return this.owner;
            }
        }

        public void Invalidate(Rectangle rc)
        {
            // Union with Empty would stretch to the origin, so (10,10,5,5) would become
            // (0,0,15,15); the first rectangle is taken as is instead.
            if (Rectangle.Empty != invalidateRect)
            {
                invalidateRect = Rectangle.Union(invalidateRect, rc);
            }
            else
            {
                invalidateRect = rc;
            }

            DoInvalidateRect();
        }

        public void SuspendInvalidate()
        {
            this.invalidateCount++;
        }

        public void ResumeInvalidate()
        {
            this.invalidateCount--;
            DoInvalidateRect();
        }

        private void DoInvalidateRect()
        {
            if (invalidateCount == 0 && OwnerControl != null)
            {
                OwnerControl.Invalidate(invalidateRect);
                // Cleared only after forwarding, so while suspended the area keeps growing across
                // calls.
                invalidateRect = Rectangle.Empty;
            }
        }

        /// <summary>
        /// 向控件集合中添加一个新的控件
        /// </summary>
        /// <param name="item"></param>
        public void Add(WndlessControl item)
        {
            // The control's Owner is set to this collection before it is listed.
            item.Owner = this;
            list.Add(item);
            this.Invalidate(item.Bounds);
        }
        public void Clear()
        {
            // An empty collection triggers no repaint.
            if (list.Count <= 0)
            {
                return;
            }

            // Bounds are merged before the list is cleared, e.g. (0,0,10,10) and (20,0,5,5) give
            // (0,0,25,10), one area covering every removed control.
            Rectangle rc = list[0].Bounds;
            for (int iCtrl = 1; iCtrl < list.Count; iCtrl++)
            {
                rc = Rectangle.Union(rc, list[iCtrl].Bounds);
            }
            list.Clear();
            this.Invalidate(rc);
        }
        public bool Contains(WndlessControl item)
        {
            return list.Contains(item);
        }
        void ICollection<WndlessControl>.CopyTo(WndlessControl[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// 获得此控件的子控件的数量
        /// </summary>
        public int Count
        {
            get { return list.Count; }
        }
        bool ICollection<WndlessControl>.IsReadOnly
        {
            get { return ((ICollection<WndlessControl>)list).IsReadOnly; }
        }
        /// <summary>
        /// 从此控件的子控件集合中移除一个控件
        /// </summary>
        public bool Remove(WndlessControl item)
        {
            bool bResult = list.Remove(item);
            if (bResult)
            {
                // Repaints only when the item was actually present.
                this.Invalidate(item.Bounds);
            }
            return bResult;
        }
        public IEnumerator<WndlessControl> GetEnumerator()
        {
            return list.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)list).GetEnumerator();
        }
    }
}
