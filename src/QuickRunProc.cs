namespace BrimeLor
{
    /// <summary>
    /// A driver's public PROC_ method, as QuickRun binds it.
    /// </summary>
    public delegate void QuickRunProc();
}
