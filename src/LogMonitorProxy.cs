namespace Ixvera.IFace.Logmonitor
{
    internal class LogMonitorProxy : ILogMonitor, Ixvera.Proglibs.Ipc2.IProxy
    {
        bool mDisposed = false;
        /// <summary>
        /// Starts at 1 for the reference that created the proxy; IncreaseReferenceCount raises it,
        /// and ReleaseReferences sends the whole count at once.
        /// </summary>
        int mReferenceCount = 1;
        Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Looked up once by the name "logmonitor" in the constructor and written into every
        /// request header.
        /// </summary>
        byte mModuleId;
        
        public int StubId { get; }
        
        internal LogMonitorProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("logmonitor");
        }
        
        /// <summary>
        /// Runs only if ReleaseReferences was never called; exceptions are swallowed because one
        /// escaping a finalizer would end the process.
        /// </summary>
        ~LogMonitorProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (System.Exception)
            {
            }
        }
        
        public void ReleaseReferences()
        {
            // Set first so a later finalizer run does not send a second remove-ref for the same
            // references.
            mDisposed = true;
            // With the connection gone no message is sent, but the proxy is still removed from the
            // handler below.
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes = 9-byte header + 4-byte amount.
                // If this proxy was handed out 3 times, the server's stub count drops by 3.
                Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(13);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.LOGMONITOR__REMOVE_REF, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(rval);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }
        
        public void IncreaseReferenceCount()
        {
            lock(this)
            {
            mReferenceCount++;
            }
        }
        
        public Ixvera.Proglibs.Ipc2.ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }
        
        public void RegisterClient(IMonitorClient client, string clientName)
        {
            // Size is the 9-byte header plus 4 bytes for the client id plus the encoded size of
            // clientName.
            int sz = 9 ;
            sz += Ixvera.IFace.Logmonitor.MonitorClientMarshaller.SizeOf(client);
            sz += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(clientName);
            Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(sz);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.LOGMONITOR_REGISTER_CLIENT, mConnectionHandler);
            // On the client side this registers client as a local stub keyed by the object, so the
            // server receives an id it can call back through.
            Ixvera.IFace.Logmonitor.MonitorClientMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend.Writer, clientName, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(rval);
            // Keeps client and this proxy reachable until after Send returns, so the finalizer
            // cannot release this proxy's references while the call is in flight.
            System.GC.KeepAlive(client);
            System.GC.KeepAlive(this);
        }
        
        public bool GetNextControllerError(out LogMessage error)
        {
            Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(9);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.LOGMONITOR_GET_NEXT_CONTROLLER_ERROR, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
            // The assertion message ties a null reply to a lost connection, in which case there
            // would be nothing to decode for the return value or the out parameter.
            Ixvera.Proglibs.Dus.Dus.Assert(rval!=null, "The connection was lost unexpectedly during method call but 'LogMonitor.GetNextControllerError' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\logmonitor.ifcodegen\\generated\\cs2\\logmonitor\\csharp2\\src\\LogMonitorProxy.cs", 119, "GetNextControllerError");
            // The bool result is read before the message, matching the order the stub writes them.
            bool retval = Ixvera.Proglibs.Ipc2.BoolMarshaller.Decode(rval.Reader, mConnectionHandler);
            error = Ixvera.IFace.Logmonitor.LogMessageMarshaller.Decode(rval.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(rval);
            System.GC.KeepAlive(this);
            return retval;
        }
        
        public void UnregisterClient()
        {
            // The request is only the header; no arguments follow.
            Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(9);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.LOGMONITOR_UNREGISTER_CLIENT, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(rval);
            System.GC.KeepAlive(this);
        }
    }
}
