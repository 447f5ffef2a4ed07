/*
 * Converts values and packet objects to and from bytes for network transfer. The primitive helpers
 * read and write fixed-width values, and length-prefixed byte arrays and strings, on a
 * MemoryStream; each returns false on a short read or an IO error. The object serializers pick the
 * binary formatter, an XmlSerializer or the raw DataPacketFormatter. Each formatter is a shared
 * static instance, and the code locks on that instance around its use. Whole packets carry a
 * two-byte formatter code that SerializePacket writes and DeserializePacket reads back first, so
 * both ends must keep that header order.
 */
using System;
using System.Xml.Serialization;

namespace NetDataLib
{
    public static class DataSerialization
    {
        /// <summary>
        /// Strings are converted to bytes with this single-byte code page on both the write and the
        /// read side, so each character takes exactly one byte in the length-prefixed chunks.
        /// </summary>
        public static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.GetEncoding("windows-1252");

        /// <summary>
        /// Adapter shapes matching BitConverter.GetBytes overloads, so one generic helper can push
        /// any fixed-size primitive.
        /// </summary>
        public delegate byte[] BitConvertFrom<T>(T val);
        /// <summary>
        /// Matches the BitConverter.ToXxx overloads; GetFromStream always passes index 0 because it
        /// reads into a fresh buffer of exactly the needed size.
        /// </summary>
        public delegate T BitConvertTo<T>(byte[] data, int index);

        /// <summary>
        /// Reads exactly size bytes and decodes them with convert; val is default(T) whenever false
        /// is returned. Bytes are in BitConverter's order, which follows the machine's endianness,
        /// so both ends must share it.
        /// </summary>
        static bool GetFromStream<T>(System.IO.MemoryStream ms, out T val, BitConvertTo<T> convert, int size)
        {
            val = default(T);
            
            var bytes = new byte[size];
            // Read returns fewer bytes than asked at the end of the stream, so a truncated message
            // yields false rather than a half-filled value.
            if (ms.Read(bytes, 0, size) != size)
            {
                return false;
            }
            val = convert(bytes, 0);
            return true;
        }
        
        /// <summary>
        /// Writes the BitConverter bytes of val at the stream's current position. Only IOException
        /// is turned into false; any other exception from Write reaches the caller.
        /// </summary>
        static bool PushOntoStream<T>(System.IO.MemoryStream ms, T val, BitConvertFrom<T> convert)
        {
            var bytes = convert(val);
            try
            {
                ms.Write(bytes, 0, bytes.Length);
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A bool takes one byte; BitConverter.ToBoolean treats any nonzero byte as true.
        /// </summary>
        public static bool GetBoolFromStream(System.IO.MemoryStream ms, out bool val)
        {
            return GetFromStream(ms, out val, BitConverter.ToBoolean, 1);
        }

        public static bool PushBoolOntoStream(System.IO.MemoryStream ms, bool val)
        {
            return PushOntoStream(ms, val, BitConverter.GetBytes);
        }

        /// <summary>
        /// Two bytes; this is also the chunk-length prefix used by the short byte array format
        /// below.
        /// </summary>
        public static bool GetUShortFromStream(System.IO.MemoryStream ms, out ushort val)
        {
            return GetFromStream(ms, out val, BitConverter.ToUInt16, 2);
        }

        public static bool PushUShortOntoStream(System.IO.MemoryStream ms, ushort val)
        {
            return PushOntoStream(ms, val, BitConverter.GetBytes);
        }

        public static bool GetIntFromStream(System.IO.MemoryStream ms, out int val)
        {
            return GetFromStream(ms, out val, BitConverter.ToInt32, 4);
        }

        public static bool PushIntOntoStream(System.IO.MemoryStream ms, int val)
        {
            return PushOntoStream(ms, val, BitConverter.GetBytes);
        }

        /// <summary>
        /// Doubles travel as 4-byte floats, so the value read back is the float widened to double
        /// and carries only float precision.
        /// </summary>
        public static bool GetDoubleFromStream(System.IO.MemoryStream ms, out double val)
        {
            float floatVal;
            if(!GetFromStream(ms, out floatVal, BitConverter.ToSingle, 4))
            {
                val = 0.0;
                return false;
            }
            val = floatVal;
            return true;
        }

        public static bool PushDoubleOntoStream(System.IO.MemoryStream ms, double val)
        {
            // The cast to float drops precision, and doubles beyond float range become infinity.
            return PushOntoStream(ms, (float)val, BitConverter.GetBytes);
        }

        /// <summary>
        /// Tells whether two doubles would read back equal after a push and get round trip, e.g.
        /// 0.1 and 0.1000000001 both cast to the same float and compare equal.
        /// </summary>
        public static bool IsDoubleSameWithinSerializedPrecision(double a, double b)
        {
            return (float)a == (float)b;
        }

        /// <summary>
        /// Reads a sequence of chunks, each a ushort length followed by that many bytes. A chunk of
        /// exactly 65535 bytes means another chunk follows; a shorter one ends the array. A
        /// zero-length first chunk leaves val null.
        /// </summary>
        static bool GetShortByteArrayFromStream(System.IO.MemoryStream ms, out byte[] val)
        {
            val = null;
            var valLength = 0;
            int bytesRead = 0;
            ushort nextByteArrayLength;
            do
            {
                if (!GetUShortFromStream(ms, out nextByteArrayLength)) return false;
                // A zero length ends the array; after a full 65535-byte chunk this is the
                // terminator written for arrays whose length is a multiple of 65535.
                if (nextByteArrayLength == 0) return true;

                // bytesRead is the total so far; a new buffer of that size is built each chunk and
                // the earlier bytes are copied in. For 70000 bytes: chunk 65535, then chunk 4465
                // into a 70000-byte buffer at offset 65535.
                bytesRead += nextByteArrayLength;
                var newVal = new byte[bytesRead];
                // Only equal on the first chunk, when val is still null and there is nothing to
                // copy.
                if (bytesRead != nextByteArrayLength)
                {
                    val.CopyTo(newVal, 0);
                }
                try
                {
                    if (ms.Read(newVal, valLength, nextByteArrayLength) != nextByteArrayLength)
                        return false;
                    valLength += nextByteArrayLength;
                }
                catch (System.IO.IOException)
                {
                    return false;
                }
                // val is only replaced after a complete chunk read, so on false it holds the bytes
                // of the earlier, fully read chunks.
                val = newVal;
            } while (nextByteArrayLength == ushort.MaxValue);
            return true;
        }

        /// <summary>
        /// Writes data as ushort-prefixed chunks of at most 65535 bytes, the format read by
        /// GetShortByteArrayFromStream. A null data array throws before anything is written.
        /// </summary>
        public static bool PushShortByteArrayOntoStream(System.IO.MemoryStream ms, byte[] data)
        {
            int dataLength = data.Length;
            int dataPos = 0;
            bool moreData = true;
            while (moreData)
            {
                var writeLength = (ushort) dataLength;
                moreData = false;
                // The >= test makes a 65535-byte array produce one full chunk and then a
                // zero-length chunk; otherwise the reader would take the full chunk as a promise
                // of more data.
                if (dataLength >= ushort.MaxValue)
                {
                    writeLength = ushort.MaxValue;
                    dataLength -= ushort.MaxValue;
                    moreData = true;
                }

                if(!PushUShortOntoStream(ms, writeLength))
                    return false;
                try
                {
                    // The zero-length final chunk writes only its prefix.
                    if (writeLength > 0)
                        ms.Write(data, dataPos, writeLength);
                    dataPos += writeLength;
                }
                catch (System.IO.IOException)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// An empty array comes back as null, which is left as the empty string; on false val is
        /// also empty.
        /// </summary>
        public static bool GetStringFromStream(System.IO.MemoryStream ms, out String val)
        {
            val = "";
            byte[] valAsBytes;
            if (!GetShortByteArrayFromStream(ms, out valAsBytes)) return false;
            
            if (valAsBytes != null)
                val = DefaultEncoding.GetString(valAsBytes);
            return true;
        }

        public static bool PushStringOntoStream(System.IO.MemoryStream ms, String str)
        {
            // The byte count equals the character count under this encoding, which is what the
            // chunk lengths measure.
            var valAsBytes = DefaultEncoding.GetBytes(str);
            return PushShortByteArrayOntoStream(ms, valAsBytes);
        }


        /// <summary>
        /// One formatter shared by every call; the methods below lock on this instance around each
        /// Serialize or Deserialize. The binder limits which types incoming data may instantiate.
        /// </summary>
        private static System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new PacketTypeBinder() };

        /// <summary>
        /// Lets the binary formatter build only this library's types and the plain system types
        /// and generic collections they hold, so received bytes cannot name any other type.
        /// </summary>
        private sealed class PacketTypeBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the name does not resolve, and that case is
                // rejected together with disallowed types.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new System.Runtime.Serialization.SerializationException("Type not allowed in received data: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so int[] and arrays of library types
                // pass, and arrays of arrays recurse.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // Only generics from the core library's System.Collections.Generic namespace, or
                // Nullable, pass, and every type argument is checked in turn: List<int> passes,
                // while a Dictionary whose value type comes from another assembly fails.
                if (type.IsGenericType)
                    return (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        && type.Assembly == typeof(object).Assembly && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
                // Non-generic types pass if they are declared in this library, or are primitives,
                // enums, or one of the listed value and string types.
                return type.Assembly == typeof(DataSerialization).Assembly || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }

        /// <summary>
        /// Raw formatter used for the RAW_DATAPACKET code and the audio codec formatter codes.
        /// </summary>
        private static Serialization.DataPacketFormatter dataPacketFormatter = new Serialization.DataPacketFormatter();
        /// <summary>
        /// One XmlSerializer per root type; each is built once here rather than on every call.
        /// </summary>
        private static XmlSerializer mXmlAliveDataFormatter = new XmlSerializer(typeof(AliveData));
        private static XmlSerializer mXmlDataPacketFormatter = new XmlSerializer(typeof(DataPacket));
        private static XmlSerializer mXmlExceptionFormatter = new XmlSerializer(typeof(NetCommonLib.ExceptionData));
        public static FormatterType mPacketFormatterType = FormatterType.C1;

        /// <summary>
        /// Decodes XML bytes into AliveData; malformed input is logged to the console and yields
        /// null, so callers must check for null.
        /// </summary>
        public static AliveData DeserializeAliveData(Byte[] aData)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);

            try
            {
                return (AliveData)mXmlAliveDataFormatter.Deserialize(ms);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Failed to deserialize data: " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Decodes the packet's contents with the formatter recorded in the contents; any code
        /// other than BINARY, including unknown ones, is tried as XML.
        /// </summary>
        public static AliveData DeserializeAliveData(DataPacket aPacket)
        {
            byte[] aData = aPacket.mContentsData.GetBinary();
            FormatterType formatterType = aPacket.mContentsData.mFormatterType;
            switch (formatterType)
            {
                case FormatterType.BINARY:
                    lock (binaryFormatter)
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);
                        try
                        {
                            return (AliveData)binaryFormatter.Deserialize(ms);
                        }
                        catch (Exception e)
                        {
                            // The failing input is logged as Base64 so the raw bytes can be
                            // inspected from the console output.
                            String str = Convert.ToBase64String(aData);
                            System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                            return null;
                        }
                    }
                case FormatterType.XML:
                default:
                    // Xml
                    lock (mXmlAliveDataFormatter)
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);
                        try
                        {
                            return (AliveData)mXmlAliveDataFormatter.Deserialize(ms);
                        }
                        catch (Exception e)
                        {
                            String str = Convert.ToBase64String(aData);
                            System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                            return null;
                        }
                    }
            }
        }

        /// <summary>
        /// Sound data is always decoded with the binary formatter, so the bytes must come from
        /// SerializeSoundData or an equivalent binary writer.
        /// </summary>
        public static SoundData DeserializeSoundData(Byte[] aData)
        {
            lock (binaryFormatter)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);

                try
                {
                    return (SoundData) binaryFormatter.Deserialize(ms);
                }
                catch (Exception e)
                {
                    String str = Convert.ToBase64String(aData);
                    System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                    return null;
                }
            }
        }

        /// <summary>
        /// Exception data is decoded with the XML serializer whatever formatter code the contents
        /// carry. Returns null and logs on failure.
        /// </summary>
        public static NetCommonLib.ExceptionData DeserializeExceptionData(DataPacket aPacket)
        {
            byte[] aData = aPacket.mContentsData.GetBinary();
            FormatterType formatterType = aPacket.mContentsData.mFormatterType;
            // Xml
            lock (mXmlExceptionFormatter)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);
                try
                {
                    return (NetCommonLib.ExceptionData)mXmlExceptionFormatter.Deserialize(ms);
                }
                catch (Exception e)
                {
                    String str = Convert.ToBase64String(aData);
                    System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Reads the two-byte header written by SerializePacket, then decodes the rest with the
        /// matching formatter; every failure path returns null.
        /// </summary>
        public static DataPacket DeserializePacket(Byte[] aData)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(aData);
            int x = ms.ReadByte();
            int y = ms.ReadByte();
            // The header is big-endian: bytes 1 and 2 give code 258. An empty array makes both
            // reads return -1, giving -257, which falls to the default case.
            FormatterType format = (FormatterType)(x * 256 + y);
            try
            {
                // The stream is now positioned just past the header, so each formatter starts at
                // the payload.
                switch (format)
                {
                    case FormatterType.BINARY:
                        lock (binaryFormatter)
                        {
                            try
                            {
                                return (DataPacket)binaryFormatter.Deserialize(ms);
                            }
                            catch (Exception e)
                            {
                                String str = Convert.ToBase64String(aData);
                                System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                                return null;
                            }
                        }
                    case FormatterType.XML:
                        // Xml
                        lock (mXmlDataPacketFormatter)
                        {
                            // This branch has no own catch; XML errors are logged and turned into
                            // null by the outer handler.
                            return (DataPacket)mXmlDataPacketFormatter.Deserialize(ms);
                        }
                    // All these codes go through the raw packet formatter.
                    case FormatterType.RAW_DATAPACKET:
                    case FormatterType.PCM_UNCOMPRESSED:
                    case FormatterType.MS_ADPCM:
                    case FormatterType.GSM_6_10:
                    case FormatterType.SPEEX:
                    case FormatterType.OPUS:
                        // Raw
                        lock (dataPacketFormatter)
                        {
                            try
                            {
                                return dataPacketFormatter.Deserialize(ms);
                            }
                            catch (Exception e)
                            {
                                String str = Convert.ToBase64String(aData);
                                System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                                return null;
                            }
                        }
                    default:
                        // Unknown formatter codes yield null without logging.
                        return null;
                }
            }
            catch (Exception e)
            {
                String str = Convert.ToBase64String(aData);
                    System.Console.WriteLine("Failed to deserialize data: " + e.ToString() + "->" + str);
                    return null;
            }
        }

        /// <summary>
        /// Always XML; returns null and logs if serialization throws.
        /// </summary>
        public static Byte[] SerializeAliveData(AliveData aAliveData)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                mXmlAliveDataFormatter.Serialize(ms, aAliveData);
                return ms.ToArray();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Mirror of DeserializeAliveData(DataPacket): BINARY uses the binary formatter and every
        /// other code falls back to XML.
        /// </summary>
        public static Byte[] SerializeAliveData(AliveData aAliveData, FormatterType mFormatterType)
        {
            switch (mFormatterType)
            {
                case FormatterType.BINARY:
                    lock (binaryFormatter)
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        try
                        {
                            binaryFormatter.Serialize(ms, aAliveData);
                            return ms.ToArray();
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                            return null;
                        }
                    }
                case FormatterType.XML:
                default:
                    // Xml
                    lock (mXmlAliveDataFormatter)
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        try
                        {
                            mXmlAliveDataFormatter.Serialize(ms, aAliveData);
                            return ms.ToArray();
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                            return null;
                        }
                    }
            }
        }

        /// <summary>
        /// Counterpart of DeserializeSoundData; binary format only.
        /// </summary>
        public static Byte[] SerializeSoundData(SoundData soundData)
        {
            lock (binaryFormatter)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                try
                {
                    binaryFormatter.Serialize(ms, soundData);
                    return ms.ToArray();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes XML whatever formatter type is passed, matching DeserializeExceptionData.
        /// </summary>
        public static Byte[] SerializeExceptionData(NetCommonLib.ExceptionData aException, FormatterType mFormatterType)
        {
            // Xml
            lock (mXmlExceptionFormatter)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                try
                {
                    mXmlExceptionFormatter.Serialize(ms, aException);
                    return ms.ToArray();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                    return null;
                }
            }
        }


        /// <summary>
        /// Serializes a whole packet with the formatter chosen by application settings, prefixed by
        /// the two-byte code that DeserializePacket reads.
        /// </summary>
        public static Byte[] SerializePacket(DataPacket aPacket)
        {
            // Accepted values are rawdatapacket, xml and binary; a missing or other value selects
            // XML.
            var configItem = System.Configuration.ConfigurationManager.AppSettings["dataPacketFormatter"];
            FormatterType format;
            if (configItem == "rawdatapacket") { format = FormatterType.RAW_DATAPACKET; }
            else if (configItem == "xml") { format = FormatterType.XML; }
            else if (configItem == "binary") { format = FormatterType.BINARY; }
            else { format = FormatterType.XML; }
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // High byte first, then low byte, the order DeserializePacket reassembles with x *
                // 256 + y.
                ms.WriteByte((byte)((int)format / 256));
                ms.WriteByte((byte)((int)format % 256));
                try
                {
                    switch (format)
                    {
                        case FormatterType.BINARY:
                            lock (binaryFormatter)
                            {
                                try
                                {
                                    binaryFormatter.Serialize(ms, aPacket);
                                    // ToArray returns the header and the payload together.
                                    return ms.ToArray();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                                    return null;
                                }
                            }
                        case FormatterType.XML:
                            lock (mXmlDataPacketFormatter)
                            {
                                mXmlDataPacketFormatter.Serialize(ms, aPacket);
                                return ms.ToArray();
                            }
                        case FormatterType.RAW_DATAPACKET:
                        case FormatterType.PCM_UNCOMPRESSED:
                        case FormatterType.MS_ADPCM:
                        case FormatterType.GSM_6_10:
                        case FormatterType.SPEEX:
                        case FormatterType.OPUS:
                        default:
                            lock (dataPacketFormatter)
                            {
                                try
                                {
                                    dataPacketFormatter.Serialize(ms, aPacket);
                                    return ms.ToArray();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                                    return null;
                                }
                            }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Failed to serialize data: " + e.ToString());
                    return null;
                }
        }
    }
}
