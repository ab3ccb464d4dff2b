namespace BrimeLor
{
    /// <summary>
    /// Console processor handed to the DLL beside the logger: it holds the console box of the
    /// main window.
    /// </summary>
    public class ConsolePrinter : IAutoProcessor
    {
        private readonly ConsoleTextBox _console;

        public ConsolePrinter(ConsoleTextBox console)
        {
            _console = console;
        }
    }
}
