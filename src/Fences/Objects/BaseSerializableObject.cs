using System.IO;
using System.Xml.Serialization;

namespace Fences.Objects
{
    /// <summary>
    /// Settings kept as XML: written to and read back from a string or a file.
    /// </summary>
    public abstract class BaseSerializableObject<T> where T : class
    {
        public virtual string GetString()
        {
            return Common.SerializeObjectToString(this);
        }

        public static T GetFromString(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader) as T;
            }
        }

        public static T GetFromFile(string path)
        {
            return GetFromString(File.ReadAllText(path));
        }

        /// <summary>
        /// The file is written through GetString, so a subclass's clean-up before saving applies.
        /// </summary>
        public void SetToFile(string path)
        {
            File.WriteAllText(path, GetString());
        }
    }
}
