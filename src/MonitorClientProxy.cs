namespace Ixvera.IFace.Logmonitor
{
    internal class MonitorClientProxy : IMonitorClient, Ixvera.Proglibs.Ipc2.IProxy
    {
        bool mDisposed = false;
        int mReferenceCount = 1;
        Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        byte mModuleId;
        
        public int StubId { get; }
        
        internal MonitorClientProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("logmonitor");
        }
        
        /// <summary>
        /// Runs only when ReleaseReferences was not called; exceptions are swallowed so none escape
        /// the finalizer.
        /// </summary>
        ~MonitorClientProxy()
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
            // Marked before sending so the finalizer does not release the same references again.
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes = 9-byte header + 4-byte amount.
                Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(13);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.MONITORCLIENT__REMOVE_REF, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(rval);
            }
            // Runs even when disconnected, so the handler no longer maps StubId to this proxy.
            mConnectionHandler.RemoveProxy(StubId);
        }
        
        public void IncreaseReferenceCount()
        {
            lock(this)
            {
            mReferenceCount++;
            }
        }
        
        public void NotifyLogMessage(LogMessage message)
        {
            // Size is the 9-byte header plus the encoded size of the message.
            int sz = 9 ;
            sz += Ixvera.IFace.Logmonitor.LogMessageMarshaller.SizeOf(message);
            Ixvera.Proglibs.Ipc2.ByteStream toSend = mConnectionHandler.Allocate(sz);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int) FunctionID.MONITORCLIENT_NOTIFY_LOG_MESSAGE, mConnectionHandler);
            Ixvera.IFace.Logmonitor.LogMessageMarshaller.Encode(toSend.Writer, message, mConnectionHandler, mBrokers);
            Ixvera.Proglibs.Ipc2.ByteStream rval = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(rval);
            // Keeps this proxy reachable until the reply is freed, so its finalizer cannot release
            // references during the call.
            System.GC.KeepAlive(this);
        }
    }
}
