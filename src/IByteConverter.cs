namespace BrimeLor
{
    /// <summary>
    /// Byte order of multi-byte register fields; ByteConverter.LE and BE implement it.
    /// </summary>
    public interface IByteConverter
    {
        byte[] ToByte(long v, int bytesize);
        byte[] ToByte(uint v);
        long? ToInt(byte[] v, int startindex, int size);
    }
}
