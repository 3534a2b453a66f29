/*
 * Acts as the client-side endpoint for a callback object. Receive reads the module byte and
 * function id, then either passes a remove-ref request to the connection handler or decodes a
 * LogMessage for the local IMonitorClient's NotifyLogMessage. Both known functions reply with an
 * empty buffer, and reference counting follows the same rules as LogMonitorStub.
 */
namespace Ixvera.IFace.Logmonitor
{
    internal class MonitorClientStub : Ixvera.Proglibs.Ipc2.IStub
    {
        internal MonitorClientStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IMonitorClient instance)
        {
            mModuleId = ch.GetModuleId("logmonitor");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }
        
        internal IMonitorClient Instance { get; }
        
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
            // The module byte is read and ignored; the reader must already be past the stub id the
            // proxy writes first.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            int msgId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            switch((FunctionID) msgId)
            {
                case FunctionID.MONITORCLIENT__REMOVE_REF: 
                    int amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    rval = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.MONITORCLIENT_NOTIFY_LOG_MESSAGE: 
                    // The message is decoded and the request freed before NotifyLogMessage runs,
                    // so the buffer is not held during the callback.
                    LogMessage message = Ixvera.IFace.Logmonitor.LogMessageMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.NotifyLogMessage(message);
                    rval = ch.Allocate(0);
                    break;
                default: 
                    // Unknown ids go to Dus.Fatal and leave rval null.
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + msgId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\MonitorClientStub.cs", 85, "Receive");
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
        /// Subtracts amount and asserts the result stays at or above 0; e.g. 2 minus 2 returns 0,
        /// while 2 minus 3 fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\MonitorClientStub.cs", 103, "DecreaseReferenceCount");
            return mReferenceCount;
        }

        /// <summary>
        /// Hands the decrement to the connection handler with this stub and the IMonitorClient type
        /// instead of changing the count here.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IMonitorClient));
        }

        readonly byte mModuleId;
    	readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        readonly IInterfaceBrokers mBrokers;
    }
}
