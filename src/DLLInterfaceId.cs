namespace BrimeLor
{
    /// <summary>
    /// Interface a sensor is reached through on the board.
    /// </summary>
    public enum DLLInterfaceId
    {
        I2C = 0,
        SPI = 1,
    }
}
