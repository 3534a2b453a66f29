/*
 * Runs the example program's Main in-process with chosen error codes and checks what it prints.
 * Every code must be notified first and then fetched, each in argument order. With no codes, the
 * program must report that nothing is pending.
 */
namespace Ixvera.IFace.Logmonitor.Tests
{
    /// <summary>
    /// The example program, as its command runs it.
    /// </summary>
    public class ExampleTests
    {
        /// <summary>
        /// Console.Out is process-wide, so the swap relies on the assembly-wide ban on parallel
        /// tests. The finally restores the real writer even when Main fails the assert, so later
        /// tests do not print into this buffer.
        /// </summary>
        static string Run(params string[] args)
        {
            System.IO.TextWriter standardOutput = System.Console.Out;
            System.IO.StringWriter printed = new System.IO.StringWriter();
            System.Console.SetOut(printed);
            try
            {
                Xunit.Assert.Equal(0, Ixvera.IFace.Logmonitor.Example.Program.Main(args));
            }
            finally
            {
                System.Console.SetOut(standardOutput);
            }
            return printed.ToString();
        }

        [Xunit.Fact]
        public void EachErrorIsNotifiedAndFetchedOnce()
        {
            string printed = Run("E100", "E200");

            // Each [^\n]* stops at the end of a line, so the pattern needs both notifications
            // before both fetches, each pair in argument order.
            Xunit.Assert.Matches("Notified: [^\n]*error_code=E100.*\nNotified: [^\n]*error_code=E200.*\nFetched: [^\n]*error_code=E100.*\nFetched: [^\n]*error_code=E200", printed);
            // The ordered pattern alone would still pass with an extra or repeated fetch, and this
            // count rules that out.
            Xunit.Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(printed, "Fetched: ").Count);
        }

        [Xunit.Fact]
        public void WithNoErrorNoneIsPending()
        {
            Xunit.Assert.Contains("No controller error is pending", Run());
        }
    }
}
