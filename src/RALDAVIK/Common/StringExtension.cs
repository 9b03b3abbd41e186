/*
 * Exposes string.IsNullOrWhiteSpace as an extension method that can be called even on a null
 * string.
 */
namespace RALDAVIK.Common
{
    public static class StringExtension
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
