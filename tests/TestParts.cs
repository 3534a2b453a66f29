/*
 * Holds the shared fixtures for the tests. A fake monitor service records the client that
 * registers with it and hands out errors from a queue. A client collects the messages it is
 * notified of, and a fixture serves the fake through LogMonitorConnector and connects a proxy to
 * it. A factory builds a message with every field set. Parallel test runs are turned off for the
 * whole assembly, because the connector is used through static calls and the tests redirect
 * Console streams, both of which every test shares.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Logmonitor.Tests
{
    /// <summary>
    /// The server's ILogMonitor: keeps the registered client and the queued errors, and can
    /// notify a message from within RegisterClient.
    /// </summary>
    class TestMonitor : ILogMonitor
    {
        public readonly System.Collections.Generic.Queue<LogMessage> Errors = new System.Collections.Generic.Queue<LogMessage>();
        public IMonitorClient Client;
        public string ClientName;
        public bool Unregistered;
        /// <summary>
        /// When set, RegisterClient calls the new client back with this message before it returns,
        /// so a test can use a notification that arrives during registration.
        /// </summary>
        public LogMessage NotifyOnRegister;

        public void RegisterClient(IMonitorClient client, string clientName)
        {
            Client = client;
            ClientName = clientName;
            if (NotifyOnRegister != null)
            {
                client.NotifyLogMessage(NotifyOnRegister);
            }
        }

        /// <summary>
        /// Errors come out in the order they were queued. On an empty queue the method returns
        /// false with a new default LogMessage, because an out parameter must be assigned on every
        /// path.
        /// </summary>
        public bool GetNextControllerError(out LogMessage error)
        {
            if (Errors.Count == 0)
            {
                error = new LogMessage();
                return false;
            }
            error = Errors.Dequeue();
            return true;
        }

        public void UnregisterClient()
        {
            Unregistered = true;
        }
    }

    class TestClient : IMonitorClient
    {
        public readonly System.Collections.Generic.List<LogMessage> Received = new System.Collections.Generic.List<LogMessage>();

        public void NotifyLogMessage(LogMessage message)
        {
            // The lock guards the list against notifications that arrive at the same time, and
            // code that reads Received should take the same lock.
            lock (Received)
            {
                Received.Add(message);
            }
        }
    }

    /// <summary>
    /// A TestMonitor served under "LOGMONITOR" and a client's proxy for it, both ended on Dispose.
    /// </summary>
    class Served : System.IDisposable
    {
        public readonly TestMonitor Monitor = new TestMonitor();
        public readonly ILogMonitor Proxy;

        public Served()
        {
            LogMonitorConnector.RegisterServer(Monitor);
            Proxy = LogMonitorConnector.Connect();
        }

        public void Dispose()
        {
            // Teardown runs in the reverse order of the constructor: the proxy is disconnected
            // before the server it points at is unregistered.
            LogMonitorConnector.Disconnect(Proxy);
            LogMonitorConnector.UnregisterServer();
        }
    }

    static class Messages
    {
        /// <summary>
        /// Every field of LogMessage and JobAttributes set, none to its default.
        /// </summary>
        public static LogMessage Full()
        {
            LogMessage message = new LogMessage();
            // The last digit of the ticks and the non-ASCII letter in ErrorMessage make a round
            // trip fail visibly if either one is truncated or encoded wrongly.
            message.Timestamp = new Ixvera.IFace.Datetime.DateTime { Ticks = 638000000000000001 };
            message.Type = LogType.Morpe;
            message.ErrorCode = "E100";
            message.ErrorMri = "mri:error";
            message.ErrorMessage = "Paper jam \u00e4";
            message.JobAttributes = new JobAttributes {
                MediaWidth = 210, MediaHeight = 297, MediaWeight = 80, MediaName = "A4", IsDuplex = true,
                OutputMri = "mri:output", Staple = "top-left", Fold = "half", Punch = "2-hole", MediaType = "plain",
                MediaColor = "white", MediaPunchCount = 2, MediaCyclicity = 3, IsTabInclusiveMedia = true,
                IsInsertMedia = true, MediaFeedDirection = "long-edge"
            };
            return message;
        }
    }
}
