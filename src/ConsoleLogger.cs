namespace BrimeLor
{
    /// <summary>
    /// Logger writing each line to the console box of the main window; safe to call from the DLL
    /// worker thread.
    /// </summary>
    public class ConsoleLogger : ILogger, ISimpleLogger
    {
        private readonly ConsoleTextBox _console;

        public ConsoleLogger(ConsoleTextBox console)
        {
            _console = console;
        }

        public void WriteLine(string text)
        {
            _console.AppendLine(text);
        }
    }
}
