namespace BrimeLor
{
    /// <summary>
    /// Reads and writes one register; the registers tab goes through it.
    /// </summary>
    public interface RegTransportProvider
    {
        int? GetOneReg(long address);
        bool PutOneReg(long address, int data);
    }
}
