namespace BrimeLor
{
    /// <summary>
    /// Console processor handed to the DLL with the logger; no member of it is called.
    /// </summary>
    public interface IAutoProcessor
    {
    }
}
