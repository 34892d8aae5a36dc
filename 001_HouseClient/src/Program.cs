/*
 * Entry point with an empty Main; its arguments are ignored.
 */
using Openlab.Common;
using Openlab.Common.Logging;

namespace HouseClient
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
