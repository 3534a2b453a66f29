// Stand-in for the Ixvera.IFace.Datetime marshaller: a DateTime travels as its ticks, one long.
namespace Ixvera.IFace.Datetime
{
    public static class DateTimeMarshaller
    {
        public static int SizeOf(DateTime value)
        {
            return sizeof(long);
        }

        public static void Encode(System.IO.BinaryWriter toSend, DateTime item, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            toSend.Write(item.Ticks);
        }

        public static DateTime Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new DateTime { Ticks = data.ReadInt64() };
        }
    }
}
