// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: serves and connects over TCP. The port is the
// setting IPC2_PORT (an environment variable), 47300 when it is unset. The handshake is the server
// name, the interface list and the protocol checksum; the server answers with one bool, whether it
// accepts the connection.
namespace Ixvera.Proglibs.Ipc2
{
    public class Connector
    {
        const int DEFAULT_PORT = 47300;

        string mProtocolChksum = "";
        System.Net.Sockets.TcpListener mListener;
        readonly System.Collections.Generic.List<ConnectionHandler> mServerConnections = new System.Collections.Generic.List<ConnectionHandler>();

        static int Port
        {
            get
            {
                string setting = System.Environment.GetEnvironmentVariable("IPC2_PORT");
                return string.IsNullOrEmpty(setting) ? DEFAULT_PORT : int.Parse(setting);
            }
        }

        public void SetProtocolChksum(string chksum)
        {
            mProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens on the loopback address, or on every address when allowRemote is true. Each
        /// accepted connection gets the stub with id 0, made by factory for instance.
        /// </summary>
        public void RegisterServerImpl(string serverName, bool allowRemote, System.Type type, object instance, StubFactory factory, System.Collections.Generic.List<string> interfaceNames)
        {
            System.Net.Sockets.TcpListener listener = allowRemote ? System.Net.Sockets.TcpListener.Create(Port) : new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, Port);
            listener.Start();
            mListener = listener;
            System.Threading.Thread acceptor = new System.Threading.Thread(() => {
                try
                {
                    while (true)
                    {
                        Accept(listener.AcceptTcpClient(), serverName, type, instance, factory, interfaceNames);
                    }
                }
                catch (System.Exception)
                {
                }
            });
            acceptor.IsBackground = true;
            acceptor.Start();
        }

        public void UnregisterServerImpl()
        {
            if (mListener != null)
            {
                mListener.Stop();
                mListener = null;
            }
            System.Collections.Generic.List<ConnectionHandler> connections;
            lock (mServerConnections)
            {
                connections = new System.Collections.Generic.List<ConnectionHandler>(mServerConnections);
            }
            foreach (ConnectionHandler connection in connections)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Connects to host, or to this machine when host is null. Throws when nothing listens or
        /// the server refuses.
        /// </summary>
        public ConnectionHandler ConnectImpl(string serverName, string host, System.Collections.Generic.List<string> interfaceNames)
        {
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            try
            {
                if (host == null)
                {
                    client.Connect(System.Net.IPAddress.Loopback, Port);
                }
                else
                {
                    client.Connect(host, Port);
                }
                client.NoDelay = true;
                System.IO.MemoryStream handshake = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(handshake);
                StringMarshaller.Encode(writer, serverName, null);
                IntMarshaller.Encode(writer, interfaceNames.Count, null);
                foreach (string interfaceName in interfaceNames)
                {
                    StringMarshaller.Encode(writer, interfaceName, null);
                }
                StringMarshaller.Encode(writer, mProtocolChksum, null);
                client.GetStream().Write(handshake.GetBuffer(), 0, (int) handshake.Length);
                if (!new System.IO.BinaryReader(client.GetStream()).ReadBoolean())
                {
                    throw new System.IO.IOException("The server '" + serverName + "' refused the connection");
                }
            }
            catch (System.Exception)
            {
                client.Close();
                throw;
            }
            ConnectionHandler ch = new ConnectionHandler(client, false, interfaceNames);
            ch.Start();
            return ch;
        }

        public void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        /// <summary>
        /// Refuses a client whose server name or interface list differ from this server's, or whose
        /// checksum, where it has one, differs from the one set here.
        /// </summary>
        void Accept(System.Net.Sockets.TcpClient client, string serverName, System.Type type, object instance, StubFactory factory, System.Collections.Generic.List<string> interfaceNames)
        {
            try
            {
                client.NoDelay = true;
                System.IO.BinaryReader reader = new System.IO.BinaryReader(client.GetStream());
                string name = StringMarshaller.Decode(reader, null);
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                for (int count = IntMarshaller.Decode(reader, null); count > 0; count--)
                {
                    names.Add(StringMarshaller.Decode(reader, null));
                }
                string chksum = StringMarshaller.Decode(reader, null);
                bool accepted = name == serverName && System.Linq.Enumerable.SequenceEqual(names, interfaceNames) && (chksum == "" || chksum == mProtocolChksum);
                if (!accepted)
                {
                    client.GetStream().WriteByte(0);
                    client.Close();
                    return;
                }
                ConnectionHandler ch = new ConnectionHandler(client, true, interfaceNames);
                ch.CreateStub(instance, type, factory, 0);
                ch.Closed += closed => {
                    lock (mServerConnections)
                    {
                        mServerConnections.Remove(closed);
                    }
                };
                lock (mServerConnections)
                {
                    mServerConnections.Add(ch);
                }
                client.GetStream().WriteByte(1);
                ch.Start();
            }
            catch (System.Exception)
            {
                client.Close();
            }
        }
    }
}
