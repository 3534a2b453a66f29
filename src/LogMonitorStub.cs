/*
 * Acts as the server-side endpoint that turns incoming requests into calls on a local ILogMonitor
 * implementation. Receive reads the module byte and function id, decodes that function's arguments
 * and frees the request buffer. It then calls the implementation and returns a reply buffer
 * holding any results; every known function gets a buffer, possibly empty. Remove-ref requests
 * from client proxies are handed to the connection handler together with the interface type.
 */
namespace Ixvera.IFace.Logmonitor
{
    internal class LogMonitorStub : Ixvera.Proglibs.Ipc2.IStub
    {
        internal LogMonitorStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, ILogMonitor instance)
        {
            mModuleId = ch.GetModuleId("logmonitor");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }
        
        internal ILogMonitor Instance { get; }
        
        public int Id { get; }
        
        public object Key { get; }
        
        /// <summary>
        /// Returns true for every method id.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }
        
        public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            Ixvera.Proglibs.Ipc2.ByteStream rval = null;
            // The module byte is read and discarded; the reader must already be past the leading
            // stub id, since the proxy writes that first.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            int msgId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            switch((FunctionID) msgId)
            {
                // The reply is sized from the marshallers first, then filled with the
                // implementation reference and SERVER_VERSION in the order ConnectUsingBrokers
                // reads them.
                case FunctionID.LOGMONITOR__CONNECT: 
                    int rvalSize = 0;
                    rvalSize += Ixvera.IFace.Logmonitor.LogMonitorMarshaller.SizeOf(Instance);
                    rvalSize += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(SERVER_VERSION);
                    rval = ch.Allocate(rvalSize);
                    ch.Free(data);
                    // On the server side, encoding Instance looks up or creates a stub keyed by it
                    // and writes that stub's id.
                    Ixvera.IFace.Logmonitor.LogMonitorMarshaller.Encode(rval.Writer, Instance, ch, mBrokers);
                    Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(rval.Writer, SERVER_VERSION, ch);
                    break;
                case FunctionID.LOGMONITOR__REMOVE_REF: 
                    // amount is the full count sent by the proxy's ReleaseReferences and may be
                    // more than 1.
                    int amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    rval = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.LOGMONITOR_REGISTER_CLIENT: 
                    // On the server the client id becomes a MonitorClientProxy, so the
                    // implementation can later call NotifyLogMessage back across the connection.
                    IMonitorClient client = Ixvera.IFace.Logmonitor.MonitorClientMarshaller.Decode(data.Reader, ch, mBrokers);
                    string clientName = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data.Reader, ch);
                    // The request buffer is freed once its arguments are decoded and before the
                    // implementation runs.
                    ch.Free(data);
                    Instance.RegisterClient(client, clientName);
                    rval = ch.Allocate(0);
                    break;
                case FunctionID.LOGMONITOR_GET_NEXT_CONTROLLER_ERROR: 
                    ch.Free(data);
                    LogMessage error; 
                    bool retval = Instance.GetNextControllerError(out error);
                    // The reply size depends on the error actually returned, so it can only be
                    // computed after the call.
                    int getNextControllerErrorSz = 0;
                    getNextControllerErrorSz += Ixvera.Proglibs.Ipc2.BoolMarshaller.SizeOf(retval);
                    getNextControllerErrorSz += Ixvera.IFace.Logmonitor.LogMessageMarshaller.SizeOf(error);
                    rval = ch.Allocate(getNextControllerErrorSz);
                    Ixvera.Proglibs.Ipc2.BoolMarshaller.Encode(rval.Writer, retval, ch);
                    Ixvera.IFace.Logmonitor.LogMessageMarshaller.Encode(rval.Writer, error, ch, mBrokers);
                    break;
                case FunctionID.LOGMONITOR_UNREGISTER_CLIENT: 
                    ch.Free(data);
                    Instance.UnregisterClient();
                    rval = ch.Allocate(0);
                    break;
                default: 
                    // Unknown function ids are reported through Dus.Fatal; rval stays null on this
                    // path.
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + msgId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\LogMonitorStub.cs", 135, "Receive");
                    break;
            }
            return rval;
        }

        private int mReferenceCount = 1;

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        /// <summary>
        /// Subtracts amount and asserts the result is not negative; e.g. from 3, an amount of 3
        /// returns 0, while an amount of 4 gives -1 and fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\LogMonitorStub.cs", 153, "DecreaseReferenceCount");
            return mReferenceCount;
        }

        /// <summary>
        /// Does not change the count here; the connection handler is given this stub, the amount
        /// and the interface type.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ILogMonitor));
        }

        readonly byte mModuleId;
    	readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        /// <summary>
        /// Sent back on connect and compared there with the client's CLIENT_VERSION.
        /// </summary>
        const string SERVER_VERSION = "3.1.0";
        readonly IInterfaceBrokers mBrokers;
    }
}
