using System.Data.SQLite;

namespace Melrovik.Client.Utils
{
  public partial class SpellHelper
  {
    /// <summary>
    /// Static readonly fields can be assigned only during type initialization and stay null until
    /// then.
    /// </summary>
    private static readonly string[] spellWords;
    private static readonly int[,] spellCodes;
    private static readonly string[] initials;
    private static readonly string[] spellNames;

    public SpellHelper() {
      
    }
  }
}
