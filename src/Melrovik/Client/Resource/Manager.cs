/*
 * Opens resources embedded in the assembly that contains Manager and turns them into streams,
 * images, cursors and icons. Every lookup goes through GetResourceStream, which prefixes the name
 * with the resource namespace and a decoded separator. The typed getters build objects from that
 * stream and turn exceptions into null. GetImage also returns a blank 16 by 16 bitmap when no
 * resource matches.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Melrovik.Client.Resource
{
    public class Manager
    {
        #region field
        /// <summary>
        /// Embedded resource names start with this text, so moving or renaming the namespace
        /// changes every name and makes all lookups miss.
        /// </summary>
        private const string prefix = "Melrovik.Client.Resource";
        private static Assembly executingAssembly;
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public Manager()
        {
        }
        static Manager()
        {
            // The assembly is captured once, so lookups always search the assembly containing
            // Manager, not the caller's assembly.
            executingAssembly = Assembly.GetExecutingAssembly();
        }
        #endregion

        #region  Method
        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static Stream GetResourceStream(string fileName)
        {
            try
            {
                string path = prefix + StringDecoder.DecodeBase64Text("LgA=") + fileName;
                // GetManifestResourceStream returns null for a name the assembly does not contain,
                // so callers get null both for a missing resource and for any exception caught
                // below.
                return executingAssembly.GetManifestResourceStream(path);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Loads the image.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static Image LoadImage(Stream input)
        {
            // Image.FromStream needs its stream to stay open for the image's lifetime, which is
            // why the stream is not disposed here.
            Image image = Image.FromStream(input);
            // A WMF or EMF metafile is copied into a Bitmap and the metafile disposed, so callers
            // get a raster image for those formats.
            if (image.RawFormat == ImageFormat.Wmf || image.RawFormat == ImageFormat.Emf)
            {
                Image bitmap = new Bitmap(image);
                image.Dispose();
                image = bitmap;
            }
            return image;
        }
        public static Image GetImage(string fileName)
        {
            try
            {
                Stream stream = GetResourceStream(fileName);
                Image image = null;
                if (stream != null)
                {
                    image = LoadImage(stream);
                }
                // Example: a missing name gives a null stream, image stays null and a new 16 by 16
                // Bitmap is returned; corrupt data makes Image.FromStream throw and the catch
                // returns null.
                return image ?? new Bitmap(16, 16);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the cursor.
        /// </summary>
        /// <param name="cursorName">Name of the cursor.</param>
        /// <returns></returns>
        public static Cursor GetCursor(string cursorName)
        {
            try
            {
                // Any exception while building the cursor from the stream gives null, so callers
                // must check the result before use.
                return new Cursor(GetResourceStream(cursorName));
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static Icon GetIcon(string fileName)
        {
            try
            {
                return new Icon(GetResourceStream(fileName));
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
