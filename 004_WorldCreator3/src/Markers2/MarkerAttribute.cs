/*
 * Declares an attribute with no members, so only its presence can matter.
 */
namespace Markers2
{
    internal class MarkerAttribute : Attribute
    {
    }
}
