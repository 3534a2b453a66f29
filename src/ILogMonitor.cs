using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Logmonitor {
/**
* This interface exposes LogMonitor
* LogMonitor must be an OIS module compliant with DEPENDENT_CTOR_POLICY policy
*/
public interface ILogMonitor {
	/**
	 * Register a forwarder for controller and ident server/client errors
	 * @param client The client object
	 * @param clientName Identification string of the registered object
	 */
	void RegisterClient(IMonitorClient client, string clientName);

	/**
	 * Get any pending controller error, if there is one
	 */
	bool GetNextControllerError(out LogMessage error);

	/**
	 * Remove a forwarder
	 */
	void UnregisterClient();
} // interface
} // namespace
