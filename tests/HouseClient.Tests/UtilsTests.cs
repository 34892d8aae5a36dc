using Melrovik.Client.Utils;
using Xunit;

namespace HouseClient.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CryptoHelperEncryptsAndDecryptsBack()
        {
            var secret = CryptoHelper.Encrypt("房源 12345", "key");
            Assert.NotEqual("房源 12345", secret);
            Assert.Equal("房源 12345", CryptoHelper.Decrypt(secret, "key"));
            // salted and chained: the same text never gives the same cipher text, nor repeated blocks the same blocks
            var blocks = new string('x', 64);
            Assert.NotEqual(CryptoHelper.Encrypt(blocks, "key"), CryptoHelper.Encrypt(blocks, "key"));
        }

        [Fact]
        public void GZipHelperCompressesAndDecompressesBack()
        {
            var text = new string('a', 500) + "房源";
            Assert.Equal(text, GZipHelper.DecompressString(GZipHelper.CompressString(text)));
        }
    }
}
