using System.Globalization;
using System.Threading;

namespace RALDAVIK.Common
{
    public static class SystemHelper
    {
        /// <summary>
        /// Sets the culture and UI culture of the current thread and the defaults for new threads.
        /// </summary>
        public static void SetCulture(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
