/*
 * Empty settings type deriving from XmlSerializable, with only a parameterless constructor.
 */
using Newgen.Base;
namespace VELVIRIO
{
    public class Settings : XmlSerializable
    {
        public Settings() { }  
    }


}
