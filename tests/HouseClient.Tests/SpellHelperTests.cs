/*
 * Checks that an address mixing Chinese characters and digits turns into its spelling code, either
 * in full or as first letters.
 */
using Melrovik.Client.Utils;
using Xunit;

namespace HouseClient.Tests
{
    public class SpellHelperTests
    {
        [Fact]
        public void MakeSpellCodeGivesFullSpellingOrFirstLettersAndKeepsOtherCharacters()
        {
            // Each character's full spelling is joined with no separator, and the digits 12 pass
            // through unchanged.
            Assert.Equal("zhongshanbeilu12hao", SpellHelper.MakeSpellCode("中山北路12号", SpellOptions.Default));
            Assert.Equal("zsbl12h", SpellHelper.MakeSpellCode("中山北路12号", SpellOptions.FirstLetter));
        }
    }
}
