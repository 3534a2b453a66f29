// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: the marshallers of the primitive types.
namespace Ixvera.Proglibs.Ipc2
{
    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return sizeof(int);
        }

        public static void Encode(System.IO.BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(System.IO.BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    public static class ByteMarshaller
    {
        public static void Encode(System.IO.BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(System.IO.BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return sizeof(bool);
        }

        public static void Encode(System.IO.BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(System.IO.BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    /// <summary>
    /// A string travels as its UTF-8 byte count and bytes; a null string as the count -1.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return sizeof(int) + (value == null ? 0 : System.Text.Encoding.UTF8.GetByteCount(value));
        }

        public static void Encode(System.IO.BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            if (value == null)
            {
                toSend.Write(-1);
                return;
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(System.IO.BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            return length < 0 ? null : System.Text.Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }
}
