// Stand-in for the Ixvera.Proglibs.Dus assertion module, written from its callers in src/: a failed
// Assert reports on standard error and the caller goes on; Fatal reports and throws.
namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Assert(bool condition, string message, string module, string file, int line, string function)
        {
            if (!condition)
            {
                Report("Assertion failed", message, module, file, line, function);
            }
        }

        /// <summary>
        /// Throws after reporting, so the caller builds no result.
        /// </summary>
        public static void Fatal(string message, string module, string file, int line, string function)
        {
            Report("Fatal error", message, module, file, line, function);
            throw new System.InvalidOperationException(message);
        }

        static void Report(string kind, string message, string module, string file, int line, string function)
        {
            System.Console.Error.WriteLine("[" + module + "] " + kind + ": " + message + " (" + file + ":" + line + ", " + function + ")");
        }
    }
}
