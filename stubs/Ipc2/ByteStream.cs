// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: one message, written or read in memory.
namespace Ixvera.Proglibs.Ipc2
{
    public class ByteStream
    {
        readonly System.IO.MemoryStream mBuffer;

        internal ByteStream(System.IO.MemoryStream buffer)
        {
            mBuffer = buffer;
            Reader = new System.IO.BinaryReader(buffer);
            Writer = new System.IO.BinaryWriter(buffer);
        }

        public System.IO.BinaryReader Reader { get; }

        public System.IO.BinaryWriter Writer { get; }

        internal byte[] ToArray()
        {
            return mBuffer.ToArray();
        }

        internal void Release()
        {
            mBuffer.Dispose();
        }
    }
}
