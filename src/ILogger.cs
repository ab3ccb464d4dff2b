namespace BrimeLor
{
    /// <summary>
    /// Line logger handed to the core, the DLL and every driver.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string text);
    }
}
