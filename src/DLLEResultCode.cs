namespace BrimeLor
{
    /// <summary>
    /// Result of a native call; OK is what the library returns on success.
    /// </summary>
    public enum DLLEResultCode
    {
        OK = 0,
    }
}
