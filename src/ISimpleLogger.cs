namespace BrimeLor
{
    /// <summary>
    /// Plain line output. Every logger handed to Core implements it beside ILogger.
    /// </summary>
    public interface ISimpleLogger
    {
        void WriteLine(string text);
    }
}
