using System.Runtime.InteropServices;
using System.Text;

namespace SW.Common.Helpers
{
    public static class MsiHelper
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string product, string property, StringBuilder value, ref int length);

        /// <summary>
        /// The install folder, without a trailing '\', of the first installed product with the upgrade code; null when none.
        /// </summary>
        public static string GetProductLocationFromInstaller(string upgradeCode)
        {
            var productCode = new StringBuilder(39);
            if (MsiEnumRelatedProducts(upgradeCode, 0, 0, productCode) != 0)
            {
                return null;
            }
            int length = 1024;
            var location = new StringBuilder(length);
            if (MsiGetProductInfo(productCode.ToString(), "InstallLocation", location, ref length) != 0)
            {
                return null;
            }
            return location.ToString().TrimEnd('\\');
        }
    }
}
