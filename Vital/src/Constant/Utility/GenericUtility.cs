using System.Text;

namespace Constant.Utility
{
    public static class GenericUtility
    {
        /// <summary>
        /// Writes two uppercase hex digits per byte, so { 0x0A, 0xFF } becomes "0AFF". An empty array
        /// gives an empty string.
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            var hex = new StringBuilder();
            foreach (var item in data)
            {
                hex.Append(item.ToString("X2"));
            }
            return hex.ToString();
        }
    }
}
