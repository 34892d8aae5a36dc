using System;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>The spiders' error log, written to the program's log.</summary>
    public static class RemindLogManager
    {
        public static void ErrorFormat(Exception ex, string format, params object[] args)
        {
            LogManager.Error(string.Format(format, args), ex);
        }
    }
}
