// Stand-in (not project code) for the widget host's Newgen.Base library: the base class through
// which the host persists a widget's settings as XML.
using System.IO;
using System.Xml.Serialization;

namespace Newgen.Base
{
    public abstract class XmlSerializable
    {
        public void Save(string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(GetType()).Serialize(stream, this);
            }
        }

        public static T Load<T>(string path) where T : XmlSerializable
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
