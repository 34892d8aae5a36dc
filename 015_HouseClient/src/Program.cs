using HouseClient;
using Openlab.Utils;
using Openlab.Utils.Html;

namespace HouseClient
{
    class Program
    {
        /// <summary>
        /// The entry point has an empty body, so running this executable exits at once.
        /// </summary>
        static void Main(string[] args)
        {
        }
    }
}
