// Stand-in for the ESBasic library's SerializeHelper: binary serialization of [Serializable] objects.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ESBasic.Helpers
{
    public static class SerializeHelper
    {
        public static byte[] SerializeObject(object obj)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, obj);
            return stream.ToArray();
        }

        public static object DeserializeBytes(byte[] buff, int offset, int count)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(buff, offset, count));
        }
    }
}
