// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: the caller's side of a remote object.
namespace Ixvera.Proglibs.Ipc2
{
    public interface IProxy
    {
        int StubId { get; }

        void ReleaseReferences();

        void IncreaseReferenceCount();
    }

    public delegate IProxy ProxyFactory(int stubId, ConnectionHandler ch);
}
