using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace XQLynxHelper
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class CompileStatusMsgTableEn
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal CompileStatusMsgTableEn()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("XQLynxHelper.CompileStatusMsgTableEn", typeof(CompileStatusMsgTableEn).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string STATUS0000 { get { return ResourceManager.GetString("STATUS0000", resourceCulture); } }
        internal static string STATUS0001 { get { return ResourceManager.GetString("STATUS0001", resourceCulture); } }
        internal static string STATUS0002 { get { return ResourceManager.GetString("STATUS0002", resourceCulture); } }
        internal static string STATUS0003 { get { return ResourceManager.GetString("STATUS0003", resourceCulture); } }
        internal static string STATUS0004 { get { return ResourceManager.GetString("STATUS0004", resourceCulture); } }
        internal static string STATUS0005 { get { return ResourceManager.GetString("STATUS0005", resourceCulture); } }
        internal static string STATUS0006 { get { return ResourceManager.GetString("STATUS0006", resourceCulture); } }
        internal static string STATUS0007 { get { return ResourceManager.GetString("STATUS0007", resourceCulture); } }
        internal static string STATUS0008 { get { return ResourceManager.GetString("STATUS0008", resourceCulture); } }
        internal static string STATUS0009 { get { return ResourceManager.GetString("STATUS0009", resourceCulture); } }
        internal static string STATUS0010 { get { return ResourceManager.GetString("STATUS0010", resourceCulture); } }
    }
}
