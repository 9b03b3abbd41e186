/*
 * Reads and writes one object of type T as an XML file with XmlSerializer, opening and closing the
 * file within each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace RALDAVIK.Common
{
    public static class XmlHelper
    {
        public static T DeserialzeXML<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                // The file must exist and its root element must fit T, or the call throws.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Overwrites the file; its folder must exist.
        /// </summary>
        public static void SerialzeXML<T>(string path, T value)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
