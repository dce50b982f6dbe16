// Stand-in for netExtensionLib.Xml of the maker's general library: XML (de)serialisation helpers
// over XmlSerializer, written from their callers.
using System.IO;
using System.Xml.Serialization;

namespace netExtensionLib.Xml
{
    public static class SerializationExtension
    {
        /// <summary>
        /// Writes obj as XML of type T to path, replacing the file.
        /// </summary>
        public static void FileSerializeAs<T>(this T obj, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        public static T FileDeserializeAs<T>(this string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static string StringSerializeAs<T>(this T obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T StringDeserializeAs<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
