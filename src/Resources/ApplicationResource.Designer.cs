using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace DirectDataLink.Resources
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class ApplicationResource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("DirectDataLink.Resources.ApplicationResource", typeof(ApplicationResource).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string error_IndefinedVariable => ResourceManager.GetString("error_IndefinedVariable", resourceCulture);

        internal static string error_LoadingRequestTelegram => ResourceManager.GetString("error_LoadingRequestTelegram", resourceCulture);

        internal static string error_MissingAttribute => ResourceManager.GetString("error_MissingAttribute", resourceCulture);

        internal static string error_MissingNode => ResourceManager.GetString("error_MissingNode", resourceCulture);

        internal static string error_ProcessingRequestException => ResourceManager.GetString("error_ProcessingRequestException", resourceCulture);

        internal static string txt_errorsOccured => ResourceManager.GetString("txt_errorsOccured", resourceCulture);

        internal static string txt_InvalidLength => ResourceManager.GetString("txt_InvalidLength", resourceCulture);

        internal static string txt_InvalidStartWith => ResourceManager.GetString("txt_InvalidStartWith", resourceCulture);

        internal static string txt_InvalidStartWithAndInvalidLength => ResourceManager.GetString("txt_InvalidStartWithAndInvalidLength", resourceCulture);

        internal static string txt_InvalidValue => ResourceManager.GetString("txt_InvalidValue", resourceCulture);

        internal static string txt_OperationNotFound => ResourceManager.GetString("txt_OperationNotFound", resourceCulture);

        internal ApplicationResource()
        {
        }
    }
}
