/*
 * Adds a Serialize extension that encodes a SimPacket with protobuf-net and returns the bytes.
 */
using System.IO;
using System.Linq;
using ProtoBuf;

namespace NetDataLib
{
    public static class SimPacketSerialization
    {
        public static byte[] Serialize(this SimPacket simPacket)
        {
            MemoryStream stream = new MemoryStream();
            Serializer.Serialize(stream, simPacket);
            return stream.ToArray();
        }
    }
}
