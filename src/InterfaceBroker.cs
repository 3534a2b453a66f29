/*
 * Creates the proxy and stub objects for the two remote interfaces, ILogMonitor and
 * IMonitorClient, and unwraps a stub back to the local object it serves. The connector and the
 * marshallers reach these methods through an IInterfaceBrokers instance. Because every method is
 * virtual, a subclass can substitute its own proxy or stub types.
 */
namespace Ixvera.IFace.Logmonitor
{
    public class InterfaceBroker
    {
        public virtual Ixvera.Proglibs.Ipc2.IProxy MakeLogMonitorProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            return new LogMonitorProxy(id, ch, brokers);
        }
        
        public virtual Ixvera.Proglibs.Ipc2.IStub MakeLogMonitorStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers, ILogMonitor instance)
        {
            return new LogMonitorStub(key, id, ch, brokers, instance);
        }
        /// <summary>
        /// The stub must be a LogMonitorStub; any other stub makes the as-cast yield null and the
        /// property access throw.
        /// </summary>
        public virtual ILogMonitor GetLogMonitorInstance(Ixvera.Proglibs.Ipc2.IStub stub)
        {
            return (stub as LogMonitorStub).Instance;
        }
        public virtual Ixvera.Proglibs.Ipc2.IProxy MakeMonitorClientProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers)
        {
            return new MonitorClientProxy(id, ch, brokers);
        }
        
        public virtual Ixvera.Proglibs.Ipc2.IStub MakeMonitorClientStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Logmonitor.IInterfaceBrokers brokers, IMonitorClient instance)
        {
            return new MonitorClientStub(key, id, ch, brokers, instance);
        }
        /// <summary>
        /// Same rule as GetLogMonitorInstance: only a MonitorClientStub yields an instance.
        /// </summary>
        public virtual IMonitorClient GetMonitorClientInstance(Ixvera.Proglibs.Ipc2.IStub stub)
        {
            return (stub as MonitorClientStub).Instance;
        }
    }
}
