/*
 * Declares an attribute type with no members, so applying it only tags the target.
 */
using System;

namespace Markers
{
    internal class MarkerAttribute : Attribute
    {
    }
}
