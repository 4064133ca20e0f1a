using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Ralnedor.SharePointInstaller.Properties {
    /// <summary>
    /// Strongly-typed access to the installer's embedded resources.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Ralnedor.SharePointInstaller.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap Banner {
            get { return (Bitmap)ResourceManager.GetObject("Banner", resourceCulture); }
        }

        internal static Bitmap CheckFail {
            get { return (Bitmap)ResourceManager.GetObject("CheckFail", resourceCulture); }
        }

        internal static Bitmap CheckOk {
            get { return (Bitmap)ResourceManager.GetObject("CheckOk", resourceCulture); }
        }

        internal static Bitmap CheckPlay {
            get { return (Bitmap)ResourceManager.GetObject("CheckPlay", resourceCulture); }
        }

        internal static Bitmap CheckWait {
            get { return (Bitmap)ResourceManager.GetObject("CheckWait", resourceCulture); }
        }

        internal static Bitmap ErrorBig {
            get { return (Bitmap)ResourceManager.GetObject("ErrorBig", resourceCulture); }
        }

        internal static byte[] Ralnedor_Ultimate_Forms_Extensions {
            get { return (byte[])ResourceManager.GetObject("Ralnedor_Ultimate_Forms_Extensions", resourceCulture); }
        }
    }
}
