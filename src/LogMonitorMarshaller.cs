/*
 * Converts an ILogMonitor reference to and from a 4-byte id on the wire. On the client the object
 * is a proxy, and its StubId is sent. On the server the real implementation is looked up or
 * registered as a stub, and that stub's Id is sent. Decode reverses this, creating or reusing a
 * proxy on the client and returning the stub's implementation on the server.
 */
namespace Ixvera.IFace.Logmonitor
{
    public static class LogMonitorMarshaller
    {
        /// <summary>
        /// Always 4 bytes whatever the value, because only an int id is written.
        /// </summary>
        public static int SizeOf(ILogMonitor value)
        {
            return sizeof(int);
        }
        
        public static void Encode(System.IO.BinaryWriter toSend, ILogMonitor logMonitor, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                 // On the client the value must be an IProxy; a local implementation would leave
                 // proxyInstance null.
                 Ixvera.Proglibs.Ipc2.IProxy proxyInstance = logMonitor as Ixvera.Proglibs.Ipc2.IProxy;
            	 toSend.Write(proxyInstance.StubId);
            }
            else
            {
                 // The object itself is the stub key, so passing the same implementation again
                 // reuses its stub and id.
                 Ixvera.Proglibs.Ipc2.IStub stubInstance = ch.GetOrCreateStub(logMonitor, typeof(ILogMonitor), (key, id, handler) => {
                                                                                                                                                                           return brokers.Logmonitor.MakeLogMonitorStub(key, id, handler, brokers, logMonitor);
                                                                                                                                                                       });
                 toSend.Write(stubInstance.Id);
            }
        }
        
        public static ILogMonitor Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            ILogMonitor logMonitor = null;
            int id = data.ReadInt32();
            if (!ch.IsServer)
            {
                logMonitor = ch.GetOrCreateProxy(id, (stubId, handler) => {
                                                                              return brokers.Logmonitor.MakeLogMonitorProxy(stubId, handler, brokers);
                                                                          }) as ILogMonitor;
            }
            else
            {
                 // The stub found for id must be a LogMonitorStub for the broker to return its
                 // implementation.
                 Ixvera.Proglibs.Ipc2.IStub stubInstance = ch.GetStub(id);
                 logMonitor = brokers.Logmonitor.GetLogMonitorInstance(stubInstance);
            }
            return logMonitor;
        }
    }
}
