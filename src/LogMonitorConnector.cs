/*
 * Registers a local ILogMonitor implementation as a server and connects clients to one, all
 * through a single shared static Connector instance. Registration hands the connector a factory
 * that wraps the implementation in a LogMonitorStub. Connecting opens a connection handler, sends
 * a connect request with stub id 0, and decodes the returned ILogMonitor proxy along with the
 * server's version string. The convenience overloads only fill in defaults: remote access off, a
 * null host and a new InterfaceBrokers.
 */
namespace Ixvera.IFace.Logmonitor
{
    public class LogMonitorConnector : Ixvera.Proglibs.Ipc2.Connector
    {
        /// <summary>
        /// Compared with the version string the server returns on connect; a mismatch trips the
        /// assertion in ConnectUsingBrokers.
        /// </summary>
        const string CLIENT_VERSION = "3.1.0";
        
        /// <summary>
        /// Every static method goes through this one instance, so server registration, connections
        /// and the protocol checksum share its state.
        /// </summary>
        static private LogMonitorConnector sInstance = new LogMonitorConnector();
        
        public static void RegisterServer(ILogMonitor instance)
        {
            RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
        }
        
        public static void RegisterServer(ILogMonitor instance, bool allowRemote)
        {
            RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
        }
        
        public static void RegisterServerUsingBrokers(ILogMonitor instance, IInterfaceBrokers brokers)
        {
            RegisterServerUsingBrokers(instance, false, brokers);
        }
        
        public static void RegisterServerUsingBrokers(ILogMonitor instance, bool allowRemote, IInterfaceBrokers brokers)
        {
            sInstance.SetProtocolChksum("3273C2B6322212EDD6D084F38B04B20D");
            
            // The names "logmonitor" and "datetime" match the two broker interfaces
            // InterfaceBrokers implements; ConnectUsingBrokers sends the same list.
            System.Collections.Generic.List<string> interfaceNames = new System.Collections.Generic.List<string>();
            interfaceNames.Add("logmonitor");
            interfaceNames.Add("datetime");
            
            // The factory runs when the connector needs a stub and always wraps the same
            // registered instance.
            sInstance.RegisterServerImpl(Defines.ModuleName, allowRemote, typeof(ILogMonitor), instance, (key, id, ch) => {
                                                                                                                                                   return brokers.Logmonitor.MakeLogMonitorStub(key, id, ch, brokers, instance);
                                                                                                                                               }, interfaceNames);
        }
        
        public static void UnregisterServer()
        {
            sInstance.UnregisterServerImpl();
        }
        
        public static ILogMonitor Connect()
        {
            return ConnectUsingBrokers(null, new InterfaceBrokers());
        }
        
        public static ILogMonitor Connect(string host)
        {
            return ConnectUsingBrokers(host, new InterfaceBrokers());
        }
        
        public static ILogMonitor ConnectUsingBrokers(IInterfaceBrokers brokers)
        {
            return ConnectUsingBrokers(null, brokers);
        }
        
        public static ILogMonitor ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
        {
            System.Collections.Generic.List<string> interfaceNames = new System.Collections.Generic.List<string>();
            interfaceNames.Add("logmonitor");
            interfaceNames.Add("datetime");
            
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch = sInstance.ConnectImpl(Defines.ModuleName, host, interfaceNames);
            // Nine bytes is the request header: a 4-byte stub id, a 1-byte module id and a 4-byte
            // function id. Here the stub id and module id are both 0, and no arguments follow.
            Ixvera.Proglibs.Ipc2.ByteStream toSend = ch.Allocate(9);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, 0, ch);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, 0, ch);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.LOGMONITOR__CONNECT, ch);
            Ixvera.Proglibs.Ipc2.ByteStream rval = ch.Send(toSend, true);
            // The reply is read in the order the stub's connect case writes it: the ILogMonitor
            // reference first, then the version string.
            ILogMonitor result = LogMonitorMarshaller.Decode(rval.Reader, ch, brokers);
            string version = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(rval.Reader, ch);
            // The buffer is freed before the version check because the string has already been
            // decoded.
            ch.Free(rval);
            Ixvera.Proglibs.Dus.Dus.Assert(version==CLIENT_VERSION, "Server version differs from client version (" + version + " != " + CLIENT_VERSION + ")", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\ILogMonitor.cs", 106, "ConnectUsingBrokers");
            
            return result;
        }
        
        /// <summary>
        /// connectorProxy must be the object returned by Connect; anything else makes the as-cast
        /// yield null and the call throw.
        /// </summary>
        public static void Disconnect(ILogMonitor connectorProxy)
        {
            sInstance.DisconnectImpl((connectorProxy as LogMonitorProxy).GetConnectionHandler());
        }
        
    }
}
