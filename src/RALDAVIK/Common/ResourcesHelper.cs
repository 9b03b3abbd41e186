using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace RALDAVIK.Common
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// Every culture that has resources of its own for resxType, without falling back to a
        /// parent. The neutral language counts, since the main assembly holds its resources.
        /// </summary>
        public static IEnumerable<TranslatedCultureInfo> GetTranslatedInstalledCultures(Type resxType)
        {
            ResourceManager resourceManager = new ResourceManager(resxType);
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (resourceManager.GetResourceSet(culture, true, false) != null)
                {
                    yield return new TranslatedCultureInfo(culture.Name, resxType);
                }
            }
        }
    }
}
