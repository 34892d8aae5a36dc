/*
 * Supplies images from the assembly's embedded resources, and every call goes through
 * Manager.GetImage, which loads a new Image each time with no caching. The top-level GetImage and
 * the nested Button, NaviBar and Desktop classes each prepend their own decoded segment to a
 * caller-supplied file name. The other getters pass one complete decoded name. A name with no
 * matching resource gives a blank 16 by 16 bitmap, and a resource that fails to load gives null,
 * so callers need to handle both results.
 */
using System.Drawing;
using System.Resources;

namespace Melrovik.Client.Resource
{
    /// <summary>
    /// Every member is static; the public constructor does nothing, so creating an instance has no
    /// effect.
    /// </summary>
    public class Images
    {
        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public Images()
        {
        }
        #endregion

        #region method
        /// <summary>
        /// fileName goes after a short decoded segment, so callers pass only the remainder of the
        /// name; Button.GetImage uses a different segment for the same kind of call.
        /// </summary>
        public static System.Drawing.Image  GetImage(string fileName)
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("LwA=") + fileName);
        }

        /// <summary>
        /// Each fixed getter like this one decodes its full name on every call and returns a
        /// distinct Image object, which the caller owns and may dispose without affecting later
        /// calls.
        /// </summary>
        public static System.Drawing.Image GetErrorImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBjAHIAbwBzAHMALgBwAG4AZwA="));
        }

        public static System.Drawing.Image GetRollImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgByAG8AbABsAC4AcABuAGcA"));
        }

        public static System.Drawing.Image GetUserImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAHUAcwBlAHIALgBwAG4AZwA="));
        }

        /// <summary>
        /// Its encoded name differs from GetUserImage's, so the two return separate resources
        /// despite their similar method names.
        /// </summary>
        public static System.Drawing.Image GetUsersImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAHUAcwBlAHIAcwAuAHAAbgBnAA=="));
        }

        public static System.Drawing.Image GetSplashImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBzAHAAbABhAHMAaABfADIALgBwAG4AZwA="));
        }

        public static System.Drawing.Image GetLoginBannerImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBsAG8AZwBpAG4AXwBiAGEAbgBuAGUAcgAuAHAAbgBnAA=="));
        }

        public static System.Drawing.Image GetAboutBannerImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBhAGIAbwB1AHQAXwBiAGEAbgBuAGUAcgAuAHAAbgBnAA=="));
        }

        public static System.Drawing.Image GetAboutBgImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBhAGIAbwB1AHQAXwBiAGcALgBwAG4AZwA="));
        }

        public static System.Drawing.Image GetPanelBgImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBwAGEAbgBlAGwAXwBiAGcALgBwAG4AZwA="));
        }

        public static System.Drawing.Image GetBtnPanelBgImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAGIAdABuAF8AcABuAGwAXwB0AGIAZwAuAHAAbgBnAA=="));
        }

        public static System.Drawing.Image GetLoadingImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBsAG8AYQBkAGkAbgBnAC4AZwBpAGYA"));
        }

        public static System.Drawing.Image GetLoading1Image()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBsAG8AYQBkAGkAbgBnADEALgBnAGkAZgA="));
        }

        public static System.Drawing.Image GetUpdatingImage()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAHUAcABkAGEAdABpAG4AZwAuAGcAaQBmAA=="));
        }
        /// <summary>
        /// When its resource is absent it returns the blank 16 by 16 bitmap rather than null, so a
        /// null check alone cannot tell absence from a real image.
        /// </summary>
        public static System.Drawing.Image GetOffline()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAG4AZQB0AHcAbwByAGsALQBvAGYAZgBsAGkAbgBlAC4AcABuAGcA"));
        }

        /// <summary>
        /// Follows the same Manager path as GetOffline, with the same rules for missing resources
        /// and load failures.
        /// </summary>
        public static System.Drawing.Image GetOnline()
        {
            return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAG4AZQB0AHcAbwByAGsALQBvAG4AbABpAG4AZQAuAGcAaQBmAA=="));
        }

        #endregion

        #region Button Resource
        /// <summary>
        /// GetImage prepends a decoded segment to a caller-supplied name, while the fixed getters
        /// below carry complete names of their own and do not call GetImage.
        /// </summary>
        public class Button
        {
            public static System.Drawing.Image GetImage(string fileName)
            {
                // This is plain string joining, so fileName must already end with whatever
                // extension the embedded name has; a wrong suffix yields the blank bitmap.
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAA==") + fileName);
            }

            public static System.Drawing.Image GetHelpImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGgAZQBsAHAALgBwAG4AZwA="));
            }

            public static System.Drawing.Image GetUpImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAHUAcAAuAHAAbgBnAA=="));
            }

            public static System.Drawing.Image GetDownImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGQAbwB3AG4ALgBwAG4AZwA="));
            }

            public static System.Drawing.Image GetFileImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGYAaQBsAGUALgBwAG4AZwA="));
            }

            public static System.Drawing.Image GetCollapseImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGMAbwBsAGwAYQBwAHMAZQAuAHAAbgBnAA=="));
            }

            public static System.Drawing.Image GetExitImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGUAeABpAHQALgBwAG4AZwA="));
            }

            public static System.Drawing.Image GetCloseImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGMAbABvAHMAZQAuAHAAbgBnAA=="));
            }

            /// <summary>
            /// Hover variants are separate resources from their plain counterparts, so a caller
            /// swapping images on mouse events gets a new Image on every call.
            /// </summary>
            public static System.Drawing.Image GetCollapseHoverImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGMAbwBsAGwAYQBwAHMAZQBfAGgAbwB2AGUAcgAuAHAAbgBnAA=="));
            }

            public static System.Drawing.Image GetExpandImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGUAeABwAGEAbgBkAC4AcABuAGcA"));
            }

            public static System.Drawing.Image GetExpandHoverImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGUAeABwAGEAbgBkAF8AaABvAHYAZQByAC4AcABuAGcA"));
            }

            public static System.Drawing.Image GetTitleBgImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAGIAbAB1AGUAXwB0AGIAZwAuAGoAcABnAA=="));
            }

            public static System.Drawing.Image GetEditImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGUAZABpAHQALgBwAG4AZwA="));
            }

            public static System.Drawing.Image GetDeleteImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGQAZQBsAGUAdABlAC4AcABuAGcA"));
            }

            public static System.Drawing.Image GetAddImage()
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBCAHUAdAB0AG8AbgAuAG8AdABoAGUAcgAuAGEAZABkAC4AcABuAGcA"));
            }
        }
        #endregion

        #region NaviBar Resource
        /// <summary>
        /// Prepends its own decoded segment so callers name NaviBar images relative to it; an
        /// unknown name yields the blank bitmap.
        /// </summary>
        public class NaviBar
        {
            public static System.Drawing.Image GetImage(string fileName)
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBOAGEAdgBpAEIAYQByAC4A") + fileName);
            }
        }
        #endregion

        #region Desktop Resource
        /// <summary>
        /// Works like NaviBar with a different decoded segment, so the same file name resolves to a
        /// different resource here.
        /// </summary>
        public class Desktop
        {
            public static System.Drawing.Image GetImage(string fileName)
            {
                return Manager.GetImage(StringDecoder.DecodeBase64Text("SQBtAGEAZwBlAHMALgBEAGUAcwBrAHQAbwBwAC4A") + fileName);
            }
        }
        #endregion
    }
}
