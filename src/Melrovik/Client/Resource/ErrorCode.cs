/*
 * Defines integer status constants: zero means success and minus one means a system error.
 */
namespace Melrovik.Client.Resource
{
    public class ErrorCode
    {
        public const int OK = 0;
        public const int SystemErr = -1;
    }
}
