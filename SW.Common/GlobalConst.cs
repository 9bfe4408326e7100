using System.Collections.Generic;

namespace SW.Common
{
    public static class GlobalConst
    {
        public const string RELEASE_VERSION = "1.0.0";

        public static readonly bool PROCESS_3D_LOCATIONS = false;

        public static readonly bool PROCESS_3D_PROJECT = false;

        public const string SWE_PRODUCT_UPGRADE_CODE = "<SWE_PRODUCT_UPGRADE_CODE>";

        public const string USER_SETTINGS_DIR = @"%APPDATA%\SWPDM";

        /// <summary>
        /// Drawing version chosen in the SSA window (the Tag of its combo item) to the version code of the export settings file.
        /// </summary>
        public static readonly Dictionary<string, string> DRAWING_VERSIONS = new Dictionary<string, string>
        {
            { "2018", "23" },
            { "2013", "22" },
            { "2010", "21" },
            { "2007", "20" },
            { "2004", "19" },
            { "2000", "18" }
        };
    }
}
