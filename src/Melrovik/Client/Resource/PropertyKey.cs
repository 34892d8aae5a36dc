/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace Melrovik.Client.Resource
{
    public class PropertyKey
    {
    }
}
