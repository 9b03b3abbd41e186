using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace RALDAVIK.Common
{
    public class AssemblyInfo
    {
        private readonly Assembly assembly;

        public AssemblyInfo(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Two-letter ISO code of the assembly's NeutralResourcesLanguageAttribute, null without it.
        /// </summary>
        public string NeutralResourcesLanguage
        {
            get
            {
                NeutralResourcesLanguageAttribute attribute = assembly.GetCustomAttribute<NeutralResourcesLanguageAttribute>();
                return attribute == null ? null : new CultureInfo(attribute.CultureName).TwoLetterISOLanguageName;
            }
        }

        /// <summary>
        /// The folder the assembly was loaded from.
        /// </summary>
        public string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(assembly.Location); }
        }
    }
}
