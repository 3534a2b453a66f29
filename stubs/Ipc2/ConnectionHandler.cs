// Stand-in for the Ixvera.Proglibs.Ipc2 IPC runtime: one TCP connection and the stubs and proxies
// that live on it. A frame is its payload length (int), a call number (int), whether it is a reply
// (bool) and the payload. A call's payload is the stub id followed by what the stub reads.
namespace Ixvera.Proglibs.Ipc2
{
    public class ConnectionHandler
    {
        readonly System.Net.Sockets.TcpClient mClient;
        readonly System.IO.Stream mStream;
        readonly System.Collections.Generic.List<string> mInterfaceNames;
        readonly object mWriteLock = new object();
        readonly System.Collections.Generic.Dictionary<int, IStub> mStubsById = new System.Collections.Generic.Dictionary<int, IStub>();
        readonly System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<object, IStub>> mStubsByKey = new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<object, IStub>>();
        readonly System.Collections.Generic.Dictionary<int, System.WeakReference<IProxy>> mProxies = new System.Collections.Generic.Dictionary<int, System.WeakReference<IProxy>>();
        readonly System.Collections.Generic.Dictionary<int, System.Threading.Tasks.TaskCompletionSource<byte[]>> mPendingCalls = new System.Collections.Generic.Dictionary<int, System.Threading.Tasks.TaskCompletionSource<byte[]>>();
        int mNextStubId = 1;
        int mNextCallId = 0;
        volatile bool mConnected = true;

        /// <summary>
        /// Raised once, when the connection is closed from either end.
        /// </summary>
        internal event System.Action<ConnectionHandler> Closed;

        internal ConnectionHandler(System.Net.Sockets.TcpClient client, bool isServer, System.Collections.Generic.List<string> interfaceNames)
        {
            mClient = client;
            mStream = client.GetStream();
            IsServer = isServer;
            mInterfaceNames = interfaceNames;
        }

        public bool IsServer { get; }

        public bool IsConnected
        {
            get { return mConnected; }
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new System.IO.MemoryStream(size));
        }

        public void Free(ByteStream stream)
        {
            if (stream != null)
            {
                stream.Release();
            }
        }

        public byte GetModuleId(string interfaceName)
        {
            return (byte) mInterfaceNames.IndexOf(interfaceName);
        }

        /// <summary>
        /// Sends a call and, when waitForReply is true, returns its reply; null when the connection
        /// is lost first.
        /// </summary>
        public ByteStream Send(ByteStream toSend, bool waitForReply)
        {
            System.Threading.Tasks.TaskCompletionSource<byte[]> reply = new System.Threading.Tasks.TaskCompletionSource<byte[]>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            int callId;
            lock (mPendingCalls)
            {
                if (!mConnected)
                {
                    return null;
                }
                callId = ++mNextCallId;
                if (waitForReply)
                {
                    mPendingCalls[callId] = reply;
                }
            }
            byte[] payload = toSend.ToArray();
            Free(toSend);
            WriteFrame(callId, false, payload);
            if (!waitForReply)
            {
                return null;
            }
            byte[] answer = reply.Task.Result;
            return answer == null ? null : new ByteStream(new System.IO.MemoryStream(answer));
        }

        public IStub GetOrCreateStub(object key, System.Type type, StubFactory factory)
        {
            lock (mStubsById)
            {
                System.Collections.Generic.Dictionary<object, IStub> stubs;
                IStub stub;
                if (mStubsByKey.TryGetValue(type, out stubs) && stubs.TryGetValue(key, out stub))
                {
                    stub.IncreaseReferenceCount();
                    return stub;
                }
                return CreateStub(key, type, factory, mNextStubId++);
            }
        }

        public IStub GetStub(int id)
        {
            lock (mStubsById)
            {
                IStub stub;
                return mStubsById.TryGetValue(id, out stub) ? stub : null;
            }
        }

        /// <summary>
        /// Drops the stub once its count reaches 0.
        /// </summary>
        public void DecreaseStubReferenceCount(IStub stub, int amount, System.Type type)
        {
            lock (mStubsById)
            {
                if (stub.DecreaseReferenceCount(amount) <= 0)
                {
                    mStubsById.Remove(stub.Id);
                    mStubsByKey[type].Remove(stub.Key);
                }
            }
        }

        /// <summary>
        /// Proxies are held weakly, so that one nobody uses can be finalized and release itself.
        /// </summary>
        public IProxy GetOrCreateProxy(int stubId, ProxyFactory factory)
        {
            lock (mProxies)
            {
                System.WeakReference<IProxy> known;
                IProxy proxy;
                if (mProxies.TryGetValue(stubId, out known) && known.TryGetTarget(out proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(stubId, this);
                mProxies[stubId] = new System.WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int stubId)
        {
            lock (mProxies)
            {
                mProxies.Remove(stubId);
            }
        }

        internal IStub CreateStub(object key, System.Type type, StubFactory factory, int id)
        {
            lock (mStubsById)
            {
                IStub stub = factory(key, id, this);
                System.Collections.Generic.Dictionary<object, IStub> stubs;
                if (!mStubsByKey.TryGetValue(type, out stubs))
                {
                    stubs = new System.Collections.Generic.Dictionary<object, IStub>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
                    mStubsByKey[type] = stubs;
                }
                stubs[key] = stub;
                mStubsById[id] = stub;
                return stub;
            }
        }

        /// <summary>
        /// Starts the thread that reads this connection's frames.
        /// </summary>
        internal void Start()
        {
            System.Threading.Thread reader = new System.Threading.Thread(ReadFrames);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Closes the socket and hands every waiting caller a null reply.
        /// </summary>
        internal void Close()
        {
            System.Collections.Generic.List<System.Threading.Tasks.TaskCompletionSource<byte[]>> waiting;
            lock (mPendingCalls)
            {
                if (!mConnected)
                {
                    return;
                }
                mConnected = false;
                waiting = new System.Collections.Generic.List<System.Threading.Tasks.TaskCompletionSource<byte[]>>(mPendingCalls.Values);
                mPendingCalls.Clear();
            }
            mClient.Close();
            foreach (System.Threading.Tasks.TaskCompletionSource<byte[]> reply in waiting)
            {
                reply.TrySetResult(null);
            }
            if (Closed != null)
            {
                Closed(this);
            }
        }

        void WriteFrame(int callId, bool isReply, byte[] payload)
        {
            System.IO.MemoryStream frame = new System.IO.MemoryStream(payload.Length + 9);
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(frame);
            writer.Write(payload.Length);
            writer.Write(callId);
            writer.Write(isReply);
            writer.Write(payload);
            try
            {
                lock (mWriteLock)
                {
                    mStream.Write(frame.GetBuffer(), 0, (int) frame.Length);
                }
            }
            catch (System.Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Replies go to their waiting caller; each call runs on a thread of its own, so that this
        /// thread goes on reading while a call waits for a call back.
        /// </summary>
        void ReadFrames()
        {
            try
            {
                System.IO.BinaryReader reader = new System.IO.BinaryReader(mStream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    int callId = reader.ReadInt32();
                    bool isReply = reader.ReadBoolean();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length)
                    {
                        break;
                    }
                    if (isReply)
                    {
                        System.Threading.Tasks.TaskCompletionSource<byte[]> reply;
                        lock (mPendingCalls)
                        {
                            if (mPendingCalls.TryGetValue(callId, out reply))
                            {
                                mPendingCalls.Remove(callId);
                            }
                        }
                        if (reply != null)
                        {
                            reply.TrySetResult(payload);
                        }
                    }
                    else
                    {
                        System.Threading.Thread call = new System.Threading.Thread(() => Dispatch(callId, payload));
                        call.IsBackground = true;
                        call.Start();
                    }
                }
            }
            catch (System.Exception)
            {
            }
            Close();
        }

        /// <summary>
        /// An exception out of the stub, an unknown stub id among them, closes the connection.
        /// </summary>
        void Dispatch(int callId, byte[] payload)
        {
            try
            {
                ByteStream data = new ByteStream(new System.IO.MemoryStream(payload));
                IStub stub = GetStub(IntMarshaller.Decode(data.Reader, this));
                ByteStream rval = stub.Receive(data, this);
                WriteFrame(callId, true, rval.ToArray());
                Free(rval);
            }
            catch (System.Exception)
            {
                Close();
            }
        }
    }
}
