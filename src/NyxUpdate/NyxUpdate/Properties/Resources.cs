/*
 * Loads embedded resources by name through one static ResourceManager; delete casts the "delete"
 * object to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace NyxUpdate.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan = new ResourceManager("NyxUpdate.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap delete
        {
            get
            {
                return (Bitmap)Resources.resourceMan.GetObject("delete");
            }
        }
    }
}
