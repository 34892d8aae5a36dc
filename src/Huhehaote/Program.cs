/*
 * Entry point whose Main does nothing and returns immediately.
 */
using HouseClient;
namespace Huhehaote
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
