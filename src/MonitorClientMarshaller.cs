/*
 * Converts an IMonitorClient callback reference to and from a 4-byte id, with the roles reversed
 * from LogMonitorMarshaller because the callback object lives on the client. On the server the
 * value is a proxy and its StubId is sent. On the client the local object is registered as a stub
 * keyed by itself, and that stub's Id is sent. Decode creates or reuses a MonitorClientProxy on
 * the server and returns the stub's local instance on the client.
 */
namespace Ixvera.IFace.Logmonitor
{
    public static class MonitorClientMarshaller
    {
        /// <summary>
        /// Always 4 bytes, the size of the id.
        /// </summary>
        public static int SizeOf(IMonitorClient value)
        {
            return sizeof(int);
        }
        
        public static void Encode(System.IO.BinaryWriter toSend, IMonitorClient monitorClient, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                 // The server can only pass back a client it holds as a proxy; a non-proxy leaves
                 // proxyInstance null.
                 Ixvera.Proglibs.Ipc2.IProxy proxyInstance = monitorClient as Ixvera.Proglibs.Ipc2.IProxy;
            	 toSend.Write(proxyInstance.StubId);
            }
            else
            {
                 // Keyed by the client object, so registering the same client twice reuses one
                 // stub id.
                 Ixvera.Proglibs.Ipc2.IStub stubInstance = ch.GetOrCreateStub(monitorClient, typeof(IMonitorClient), (key, id, handler) => {
                                                                                                                                                                                  return brokers.Logmonitor.MakeMonitorClientStub(key, id, handler, brokers, monitorClient);
                                                                                                                                                                              });
                 toSend.Write(stubInstance.Id);
            }
        }
        
        public static IMonitorClient Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            IMonitorClient monitorClient = null;
            int id = data.ReadInt32();
            if (ch.IsServer)
            {
                monitorClient = ch.GetOrCreateProxy(id, (stubId, handler) => {
                                                                                 return brokers.Logmonitor.MakeMonitorClientProxy(stubId, handler, brokers);
                                                                             }) as IMonitorClient;
            }
            else
            {
                 // The stub found for id must be a MonitorClientStub for GetMonitorClientInstance
                 // to return its instance.
                 Ixvera.Proglibs.Ipc2.IStub stubInstance = ch.GetStub(id);
                 monitorClient = brokers.Logmonitor.GetMonitorClientInstance(stubInstance);
            }
            return monitorClient;
        }
    }
}
