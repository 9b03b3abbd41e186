using System;
using System.Globalization;
using System.Resources;

namespace RALDAVIK.Common
{
    /// <summary>
    /// A culture whose DisplayName is the language's name in the UI language in force when it was
    /// made: the resource entry named by its two-letter code, else the culture's NativeName.
    /// </summary>
    public class TranslatedCultureInfo : CultureInfo
    {
        private readonly string displayName;

        public TranslatedCultureInfo(string name, Type resxType) : base(name)
        {
            string translatedName = new ResourceManager(resxType).GetString(TwoLetterISOLanguageName);
            displayName = string.IsNullOrEmpty(translatedName) ? NativeName : translatedName;
        }

        public override string DisplayName
        {
            get { return displayName; }
        }
    }
}
