/*
 * Enumerates two processor architectures, x86 and x64, and no other values.
 */
namespace RALDAVIK.Common
{
    public enum Platform
    {
        x86,
        x64
    }
}
