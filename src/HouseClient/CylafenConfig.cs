/*
 * Holds URL templates for the cylafen and eeju sites, each built from the area code that AreaManager
 * reports for the cylafen site.
 */
using Openlab.Common;

namespace HouseClient
{
    public class CylafenConfig
    {
        /// <summary>
        /// Built on each access, so they take the AreaCode of that moment.
        /// </summary>
        public static string CityLoginSuccessUrl => "http://" + AreaCode + ".cylafen.com/";
        public static readonly string DefaultLoginSuccessUrl = "http://www.cylafen.com/default.aspx";
        /// <summary>
        /// string.Format fills {0} with the c value.
        /// </summary>
        public static string SellDistrictUrl => @"http://post.cylafen.com/post/selectdistrict.aspx?city=" + AreaCode + "&c={0}&b=1&s=6";//http://jn.post.cylafen.com/post/selectdistrict.aspx?city=jn&c=5000&b=1&s=6
        public static string RentDistrictUrl => @"http://post.cylafen.com/post/selectdistrict.aspx?city=" + AreaCode + "&c={0}&b=1&s=1";
        public static string GetXiaoquUrl => @"http://" + AreaCode + ".eeju.com/agent/group.php?key={0}";//http://nb.eeju.com/agent/group.php?key=%u7F3A
        public static string SelectClassUrl => "http://post.cylafen.com/post/selectclass.aspx?city=" + AreaCode;
        public static string UploadImageUrl => "http://" + AreaCode + ".eeju.com/agent/ajax_ImageUp.php";
        public static string UploadImageRefererUrl => "http://" + AreaCode + ".eeju.com/agent/ajax_upimage.html";
        /// <summary>
        /// Read on every access through AreaManager.CheckSite; the result is whatever that call
        /// places in areaCode, which starts as null.
        /// </summary>
        public static string AreaCode
        {
            get
            {
                string areaCode = null;
                AreaManager.Instance.CheckSite("cylafen", ref areaCode);
                return areaCode;
            }
        }
    }
}
