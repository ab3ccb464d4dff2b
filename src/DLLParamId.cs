namespace BrimeLor
{
    /// <summary>
    /// Parameters of the native library's Get and Set.
    /// </summary>
    public enum DLLParamId
    {
        RESET = 0,
        FWVERSION = 1,
    }
}
