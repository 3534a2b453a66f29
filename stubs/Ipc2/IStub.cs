// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: the server side of one object on a connection.
namespace Ixvera.Proglibs.Ipc2
{
    public interface IStub
    {
        int Id { get; }

        object Key { get; }

        /// <summary>
        /// Reads the call from data, which stands after the stub id, and returns the reply.
        /// </summary>
        ByteStream Receive(ByteStream data, ConnectionHandler ch);

        void IncreaseReferenceCount();

        int DecreaseReferenceCount(int amount);
    }

    public delegate IStub StubFactory(object key, int id, ConnectionHandler ch);
}
