/*
 * Declares a nested Style class within the partial Resource class, which outside code cannot
 * instantiate.
 */
using System.CodeDom.Compiler;
using Android.Runtime;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public partial class Resource
    {
        public partial class Style
        {
            /// <summary>
            /// Being private, this constructor stops code outside Style from creating instances.
            /// </summary>
            private Style()
            {
            }
        }
    }
}
