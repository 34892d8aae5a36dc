namespace Melrovik.Client.Controls.TreeList
{
	/// <summary>
	/// Summary description for HitInfo.
	/// </summary>
	public class HitInfo
	{
		public enum eHitType
		{
			kColumnHeader = 1,
			kColumnHeaderResize
		};

		public HitInfo()
		{
		}

		public HitInfo.eHitType HitType;
		public TreeListColumn Column;
	}
}
