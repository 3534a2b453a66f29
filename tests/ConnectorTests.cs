/*
 * Exercises LogMonitorConnector end to end over real connections on this machine, using the helper
 * types TestMonitor, TestClient, Messages and Served. Most tests open a Served in a using block,
 * which provides a served Monitor and a connected Proxy and is disposed at the end of the block.
 * The others register, connect, disconnect and unregister by hand. The checks read the server-side
 * monitor to see which calls crossed the connection, and compare proxy identity and stub ids to
 * see how remote objects are shared and dropped. ConnectWithNoServerListeningThrows relies on
 * every other test having unregistered its server.
 */
namespace Ixvera.IFace.Logmonitor.Tests
{
    /// <summary>
    /// Each job over a real connection on this machine, through LogMonitorConnector.
    /// </summary>
    public class ConnectorTests
    {
        [Xunit.Fact]
        public void ServesLocallyAndToAHostNameOfThisMachine()
        {
            // The local half calls UnregisterClient only after Disconnect, so the call does not
            // reach the monitor and Unregistered stays false. The same monitor then records the
            // remote half's call, which is made before Disconnect.
            TestMonitor monitor = new TestMonitor();
            LogMonitorConnector.RegisterServer(monitor);
            ILogMonitor local = LogMonitorConnector.Connect();
            LogMonitorConnector.Disconnect(local);
            local.UnregisterClient();
            LogMonitorConnector.UnregisterServer();
            Xunit.Assert.False(monitor.Unregistered);

            // Serving with the second argument true and connecting by the host name localhost
            // checks that a named host of this machine is reached, not only the default local
            // connection.
            LogMonitorConnector.RegisterServer(monitor, true);
            ILogMonitor remote = LogMonitorConnector.Connect("localhost");
            remote.UnregisterClient();
            LogMonitorConnector.Disconnect(remote);
            LogMonitorConnector.UnregisterServer();
            Xunit.Assert.True(monitor.Unregistered);
        }

        [Xunit.Fact]
        public void RegisteredClientIsNotifiedEvenWhileItsRegistrationWaits()
        {
            using (Served served = new Served())
            {
                TestClient client = new TestClient();
                // The monitor notifies the client from inside RegisterClient. The notification
                // therefore travels back to the client while the client's own registration call
                // still waits for its reply, and exactly one message must arrive.
                served.Monitor.NotifyOnRegister = Messages.Full();
                served.Proxy.RegisterClient(client, "test-client");

                Xunit.Assert.Equal("test-client", served.Monitor.ClientName);
                // The monitor holds a proxy for the client, not the TestClient object itself.
                Xunit.Assert.IsAssignableFrom<Ixvera.Proglibs.Ipc2.IProxy>(served.Monitor.Client);
                Xunit.Assert.Equal(Messages.Full(), Xunit.Assert.Single(client.Received));
            }
        }

        [Xunit.Fact]
        public void GetNextControllerErrorReturnsEveryField()
        {
            using (Served served = new Served())
            {
                served.Monitor.Errors.Enqueue(Messages.Full());
                LogMessage error;

                Xunit.Assert.True(served.Proxy.GetNextControllerError(out error));
                Xunit.Assert.Equal(Messages.Full(), error);
                Xunit.Assert.Equal(Messages.Full().ToString(), error.ToString());
            }
        }

        [Xunit.Fact]
        public void UnregisterClientReachesTheServer()
        {
            using (Served served = new Served())
            {
                served.Proxy.RegisterClient(new TestClient(), "test-client");
                served.Proxy.UnregisterClient();

                // Unregistered is read from the server-side monitor, so true shows that the call
                // crossed the connection.
                Xunit.Assert.True(served.Monitor.Unregistered);
            }
        }

        [Xunit.Fact]
        public void ReleasingAProxyDropsTheStubOnTheOtherSide()
        {
            using (Served served = new Served())
            {
                TestClient client = new TestClient();
                served.Proxy.RegisterClient(client, "first");
                Ixvera.Proglibs.Ipc2.IProxy first = (Ixvera.Proglibs.Ipc2.IProxy) served.Monitor.Client;
                // Registering the same client again hands the monitor the very same proxy object,
                // so the second registration reuses the proxy instead of making another.
                served.Proxy.RegisterClient(client, "again");
                Xunit.Assert.Same(first, served.Monitor.Client);

                // Both references go back at once, so the client's stub is dropped and the next
                // registration makes a new one.
                first.ReleaseReferences();
                served.Proxy.RegisterClient(client, "fresh");

                Xunit.Assert.NotEqual(first.StubId, ((Ixvera.Proglibs.Ipc2.IProxy) served.Monitor.Client).StubId);
            }
        }

        /// <summary>
        /// Counts the log monitor stubs and proxies it is asked to make, then lets the base broker
        /// make them.
        /// </summary>
        class CountingBroker : InterfaceBroker
        {
            public int LogMonitorStubs;
            public int LogMonitorProxies;

            public override Ixvera.Proglibs.Ipc2.IStub MakeLogMonitorStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, ILogMonitor instance)
            {
                LogMonitorStubs++;
                return base.MakeLogMonitorStub(key, id, ch, brokers, instance);
            }

            public override Ixvera.Proglibs.Ipc2.IProxy MakeLogMonitorProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
            {
                LogMonitorProxies++;
                return base.MakeLogMonitorProxy(id, ch, brokers);
            }
        }

        class CountingBrokers : IInterfaceBrokers
        {
            /// <summary>
            /// Only the log monitor broker counts; the Datetime broker is the plain one.
            /// </summary>
            public Ixvera.IFace.Datetime.InterfaceBroker Datetime { get; } = new Ixvera.IFace.Datetime.InterfaceBroker();

            public InterfaceBroker Logmonitor { get; } = new CountingBroker();
        }

        [Xunit.Fact]
        public void CustomBrokersMakeTheStubAndTheProxy()
        {
            // The two sides get separate broker sets, so each count shows work done on one side
            // only.
            CountingBrokers server = new CountingBrokers();
            CountingBrokers client = new CountingBrokers();
            LogMonitorConnector.RegisterServerUsingBrokers(new TestMonitor(), server);
            ILogMonitor proxy = LogMonitorConnector.ConnectUsingBrokers(client);
            LogMonitorConnector.Disconnect(proxy);
            LogMonitorConnector.UnregisterServer();

            // One connection yields exactly one log monitor stub on the server and one proxy on
            // the client.
            Xunit.Assert.Equal(1, ((CountingBroker) server.Logmonitor).LogMonitorStubs);
            Xunit.Assert.Equal(1, ((CountingBroker) client.Logmonitor).LogMonitorProxies);
        }

        [Xunit.Fact]
        public void ConnectWithNoServerListeningThrows()
        {
            // Nothing is served here, so Connect throws; any exception type passes.
            Xunit.Assert.ThrowsAny<System.Exception>(() => LogMonitorConnector.Connect());
        }

        [Xunit.Fact]
        public void GetNextControllerErrorWithNothingPendingReturnsFalse()
        {
            using (Served served = new Served())
            {
                LogMessage error;

                // With nothing pending, the out value equals a new default LogMessage rather than
                // being null.
                Xunit.Assert.False(served.Proxy.GetNextControllerError(out error));
                Xunit.Assert.Equal(new LogMessage(), error);
            }
        }
    }
}
