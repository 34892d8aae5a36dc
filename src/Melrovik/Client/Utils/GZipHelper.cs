/*
 * Compresses strings and files with GZip, using UTF-8 to turn strings into bytes and Base64 to
 * carry compressed bytes as text, so DecompressString reverses only the output of CompressString.
 * Both string and file decompression read the final four bytes of the GZip data, which the format
 * reserves for the uncompressed length, to size their buffers before reading. String methods
 * swallow errors and report them through their return value, while the file methods let exceptions
 * propagate and close their streams in finally blocks.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// класс для работы со строками и файлами с применением GZipStream
    /// </summary>
    public class GZipHelper
    {
        /// <summary>
        /// Shared by CompressString and DecompressString; both must use the same encoding or
        /// round-tripped text changes.
        /// </summary>
        private static Encoding _encoding;

        static GZipHelper()
        {
            _encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Компрессия строки
        /// </summary>
        /// <param name="input">исходная строка</param>
        /// <returns>сжатая строка</returns>
        public static string CompressString(string input)
        {
            // Null and empty input both map to an empty string, never to the Base64 of an empty
            // GZip stream.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Stays empty if any step below throws, so callers cannot tell a failure from empty
            // input.
            string result = string.Empty;
            MemoryStream ms = null;
            GZipStream zs = null;

            try
            {
                byte[] buffer = _encoding.GetBytes(input);
                ms = new MemoryStream();

                // leaveOpen is true so ms survives disposing zs; the using block must end before
                // ToArray because disposing the GZip stream writes its final block and trailer
                // into ms.
                using (zs = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    zs.Write(buffer, 0, buffer.Length);
                }

                byte[] compressed = ms.ToArray();
                result = Convert.ToBase64String(compressed);
            }
            catch
            {

            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                }
                if (zs != null)
                {
                    zs.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Декомпрессия строки
        /// </summary>
        /// <param name="base64String">сжатая строка</param>
        /// <returns>возвращает разжатую строку</returns>
        public static string DecompressString(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return string.Empty;
            }

            string result = string.Empty;

            try
            {
                // Throws on invalid Base64, and the indexing below throws on fewer than four
                // bytes; both are caught and turned into null.
                byte[] bytes = Convert.FromBase64String(base64String);
                byte[] length = new byte[4];
                // For example, "hello" compresses with trailer bytes 05 00 00 00, which
                // BitConverter on a little-endian machine reads as 5.
                length[0] = bytes[bytes.Length - 4]; // дополнительные символы в потоке
                length[1] = bytes[bytes.Length - 3]; // определяют длину распакованных данных
                length[2] = bytes[bytes.Length - 2];
                length[3] = bytes[bytes.Length - 1];
                int decompressLength = BitConverter.ToInt32(length, 0);

                using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
                {
                    using (GZipStream zs = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[decompressLength];
                        int read = 0, n;
                        while (read < decompressLength && (n = zs.Read(buffer, read, decompressLength - read)) > 0) read += n;
                        result = _encoding.GetString(buffer, 0, read);
                    }
                }
            }
            catch
            {
                // Unlike CompressString, failure here yields null rather than an empty string.
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Компрессия файла
        /// </summary>
        /// <param name="sourceFile">исходный файл</param>
        /// <param name="destinationFile">целевой файл</param>
        public static void CompressFile(string sourceFile, string destinationFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException();
            }

            byte[] buffer = null;
            FileStream inputFileStream = null;
            FileStream outputFileStream = null;
            GZipStream compressionFileStream = null;
            try
            {
                inputFileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The whole source is loaded into memory; a short read aborts with
                // ApplicationException before the destination file is created.
                buffer = new byte[inputFileStream.Length];
                int readLength = inputFileStream.Read(buffer, 0, buffer.Length);
                if (readLength != buffer.Length)
                {
                    throw new ApplicationException();
                }

                // FileMode.Create overwrites an existing destination file.
                outputFileStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write);
                compressionFileStream = new GZipStream(outputFileStream, CompressionMode.Compress, true);
                compressionFileStream.Write(buffer, 0, buffer.Length);
            }
            finally
            {
                if (inputFileStream != null)
                {
                    inputFileStream.Close();
                }

                // The GZip stream must be closed before outputFileStream so its final block and
                // trailer reach the file; because leaveOpen is true, the file stream is then
                // closed separately.
                if (compressionFileStream != null)
                {
                    compressionFileStream.Close();
                }

                if (outputFileStream != null)
                {
                    outputFileStream.Close();
                }
            }
        }

        /// <summary>
        /// Декомпрессия файла
        /// </summary>
        /// <param name="sourceFile">исходный файл</param>
        /// <param name="destinationFile">файл с результатом</param>
        public static void DecompressFile(string sourceFile, string destinationFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException();
            }

            FileStream sourceStream = null;
            FileStream destinationStream = null;
            GZipStream decompressionStream = null;
            byte[] quartetBuffer = null;

            try
            {
                sourceStream = new FileStream(sourceFile, FileMode.Open);
                decompressionStream = new GZipStream(sourceStream, CompressionMode.Decompress, true);

                quartetBuffer = new byte[4];
                // Reads the GZip trailer length from the last four bytes, then rewinds so
                // decompression starts from the header.
                int position = (int)sourceStream.Length - 4;
                sourceStream.Position = position;
                sourceStream.Read(quartetBuffer, 0, 4);
                sourceStream.Position = 0;
                int length = BitConverter.ToInt32(quartetBuffer, 0);

                // The extra 100 bytes give room for the fixed 100-byte reads below; offset
                // advances by each read so chunks are stored back to back.
                byte[] buffer = new byte[length + 100];
                int offset = 0;
                int total = 0;

                while (true)
                {
                    int bytesRead = decompressionStream.Read(buffer, offset, 100);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    offset += bytesRead;
                    total += bytesRead;
                }

                // The destination is only created after the whole source decompresses, so a
                // failure above leaves no new output file.
                destinationStream = new FileStream(destinationFile, FileMode.Create);
                destinationStream.Write(buffer, 0, total);
                destinationStream.Flush();
            }
            finally
            {
                if (sourceStream != null)
                {
                    sourceStream.Close();
                }
                if (decompressionStream != null)
                {
                    decompressionStream.Close();
                }
                if (destinationStream != null)
                {
                    destinationStream.Close();
                }
            }
        }
    }
}
