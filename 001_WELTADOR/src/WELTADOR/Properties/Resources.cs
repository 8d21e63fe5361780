/*
 * Exposes bitmaps embedded in the WELTADOR.Properties.Resources resource set as typed static
 * properties. Each one is fetched by name through a shared, lazily created ResourceManager, using
 * the Culture override when one is set.
 */
using System.Reflection;

namespace WELTADOR.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Created on the first read of ResourceManager and reused on every later read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Stays null unless Culture is assigned; with a null culture, ResourceManager looks up the
        /// current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built only once, bound to this assembly and the base name of the
                // embedded resource set.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WELTADOR.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Changing this affects every bitmap lookup made after the assignment, for the whole
            // process.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each bitmap property below follows this pattern: look up the name with resourceCulture,
        /// then cast the result to Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap close1
        {
            get
            {
                object obj = ResourceManager.GetObject("close1", resourceCulture);
                // A resource stored under this name with a type other than Bitmap makes the cast
                // throw InvalidCastException.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap img_ip
        {
            get
            {
                object obj = ResourceManager.GetObject("img_ip", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap user
        {
            get
            {
                object obj = ResourceManager.GetObject("user", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap wifi1
        {
            get
            {
                object obj = ResourceManager.GetObject("wifi1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap wifi2
        {
            get
            {
                object obj = ResourceManager.GetObject("wifi2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap wifi3
        {
            get
            {
                object obj = ResourceManager.GetObject("wifi3", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap wifi4
        {
            get
            {
                object obj = ResourceManager.GetObject("wifi4", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        internal static global::System.Drawing.Bitmap wifi5
        {
            get
            {
                object obj = ResourceManager.GetObject("wifi5", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
