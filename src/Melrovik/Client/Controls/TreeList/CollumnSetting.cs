/*
 * Holds the left margin and header height of a TreeListView's columns; setting either one
 * recalculates the owner's visible column rectangles and repaints it.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace Melrovik.Client.Controls.TreeList
{
	/// <summary>
	/// Summary description for CollumnSetting.
	/// </summary>
	[TypeConverter(typeof(CollumnSettingConverter))]
	public class CollumnSetting
	{
		private TreeListView _owner;
		private int _leftMargin = 5;
		private int _headerHeight = 20;

		/// <summary>
		/// The owner must not be null, because both setters call into it.
		/// </summary>
		public CollumnSetting(TreeListView owner)
		{
			_owner = owner;
		}

		[DefaultValue(5)]
		public int LeftMargin
		{
			get{ return _leftMargin; }
			set
			{
				_leftMargin = value;
				_owner.Columns.RecalcVisibleColumsRect();
				_owner.Invalidate();
			}
		}

		[DefaultValue(20)]
		public int HeaderHeight
		{
			get{ return _headerHeight; }
			set
			{
				_headerHeight = value;
				_owner.Columns.RecalcVisibleColumsRect();
				_owner.Invalidate();
			}
		}
	}
}
