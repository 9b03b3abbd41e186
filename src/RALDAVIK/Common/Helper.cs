using Newtonsoft.Json;

namespace RALDAVIK.Common
{
    public static class Helper
    {
        /// <summary>
        /// Json.NET writes only the [DataMember] properties of a [DataContract] class.
        /// </summary>
        public static string SerializeToJSON(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
