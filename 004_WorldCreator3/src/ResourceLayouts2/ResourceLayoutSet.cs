/*
 * Pairs a name with an array of Veldrid resource layouts; the name is fixed at construction, while
 * the array can be replaced later.
 */
using System.ComponentModel;
using Veldrid;
using ResourceLayout = Veldrid.ResourceLayout;

namespace ResourceLayouts2
{
    internal class ResourceLayoutSet
    {
        public readonly string Name;
        public ResourceLayout[] Layouts;

        [LocalizableAttribute(false)]
        public ResourceLayoutSet(string name, ResourceLayout[] layouts)
        {
            this.Name = name;
            this.Layouts = layouts;
        }
    }
}
