/*
 * Runs the log monitor end to end in one process. Main serves an ExampleMonitor through
 * LogMonitorConnector, connects to it, and registers a PrintingClient through that connection.
 * Each command-line argument becomes a controller error raised on the served object, which queues
 * the error and notifies the registered client. Main then drains the queue through the connection
 * and tears everything down in the reverse order of setup. ExampleMonitor keeps its queue and
 * client fields under one lock, since it is reached both through the connection and directly from
 * Main.
 */
namespace Ixvera.IFace.Logmonitor.Example
{
    /// <summary>
    /// The caller's part of both sides: serves a small ILogMonitor, connects to it, registers a
    /// printing IMonitorClient, raises one controller error per argument and fetches them back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ExampleMonitor monitor = new ExampleMonitor();
            LogMonitorConnector.RegisterServer(monitor);
            ILogMonitor logMonitor = LogMonitorConnector.Connect();
            // The monitor receives the client as it comes across the connection, not this
            // PrintingClient object itself.
            logMonitor.RegisterClient(new PrintingClient(), "example");

            foreach (string errorCode in args)
            {
                LogMessage error = new LogMessage();
                error.Timestamp = new Ixvera.IFace.Datetime.DateTime { Ticks = System.DateTime.UtcNow.Ticks };
                error.Type = LogType.Ore;
                error.ErrorCode = errorCode;
                error.ErrorMessage = "Controller error " + errorCode;
                error.JobAttributes = new JobAttributes { MediaWidth = 210, MediaHeight = 297, MediaWeight = 80, MediaName = "A4", IsDuplex = true };
                // The error is raised on the served object directly, not through logMonitor, so
                // the queue fills before any fetch. Each raise also notifies the client registered
                // above.
                monitor.RaiseControllerError(error);
            }

            LogMessage pending;
            // The first fetch decides between the empty message and the loop. With the arguments
            // E1 E2, the loop prints E1, then E2, and stops when the third fetch returns false.
            if (!logMonitor.GetNextControllerError(out pending))
            {
                System.Console.WriteLine("No controller error is pending");
            }
            else
            {
                do
                {
                    System.Console.WriteLine("Fetched: " + pending);
                }
                while (logMonitor.GetNextControllerError(out pending));
            }

            // UnregisterClient is itself a call over the connection, so it has to come before
            // Disconnect; stopping the server comes last.
            logMonitor.UnregisterClient();
            LogMonitorConnector.Disconnect(logMonitor);
            LogMonitorConnector.UnregisterServer();
            return 0;
        }
    }

    /// <summary>
    /// Queues the controller errors that are raised and passes each to the registered client.
    /// </summary>
    class ExampleMonitor : ILogMonitor
    {
        /// <summary>
        /// This queue is also the lock for mClient and mClientName, so registering, unregistering,
        /// raising and fetching never interleave inside their locked parts.
        /// </summary>
        readonly System.Collections.Generic.Queue<LogMessage> mErrors = new System.Collections.Generic.Queue<LogMessage>();
        IMonitorClient mClient;
        string mClientName;

        public void RaiseControllerError(LogMessage error)
        {
            IMonitorClient client;
            lock (mErrors)
            {
                mErrors.Enqueue(error);
                client = mClient;
            }
            // The client is called after the lock is released, so a slow notification does not
            // hold up fetches or registrations waiting on the same lock. With no client
            // registered, the error is only queued.
            if (client != null)
            {
                client.NotifyLogMessage(error);
            }
        }

        public void RegisterClient(IMonitorClient client, string clientName)
        {
            lock (mErrors)
            {
                // A second registration replaces the first client and name, so only the latest
                // client is notified.
                mClient = client;
                mClientName = clientName;
            }
            System.Console.WriteLine("Registered client '" + clientName + "'");
        }

        public bool GetNextControllerError(out LogMessage error)
        {
            lock (mErrors)
            {
                // On an empty queue the out value is a new default LogMessage, never null, and the
                // result is false.
                if (mErrors.Count == 0)
                {
                    error = new LogMessage();
                    return false;
                }
                error = mErrors.Dequeue();
                return true;
            }
        }

        public void UnregisterClient()
        {
            lock (mErrors)
            {
                // With no client registered the name is null, which the concatenation prints as
                // empty quotes.
                System.Console.WriteLine("Unregistered client '" + mClientName + "'");
                mClient = null;
                mClientName = null;
            }
        }
    }

    class PrintingClient : IMonitorClient
    {
        public void NotifyLogMessage(LogMessage message)
        {
            System.Console.WriteLine("Notified: " + message);
        }
    }
}
