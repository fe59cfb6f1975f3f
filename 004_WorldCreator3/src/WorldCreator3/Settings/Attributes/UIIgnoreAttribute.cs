/*
 * Two memberless marker attributes; any effect comes from code that checks for them.
 */
using System;

namespace WorldCreator3.Settings.Attributes
{
    public class UIIgnoreAttribute : Attribute
    {
    }

    public class UISkipInsideAttribute : Attribute
    {
    }
}
