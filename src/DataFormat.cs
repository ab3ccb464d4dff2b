namespace BrimeLor
{
    /// <summary>
    /// Display format of a data column.
    /// </summary>
    public enum DataFormat
    {
        Default,
    }
}
