namespace BrimeLor
{
    /// <summary>
    /// 0 is an inactive channel. ConfigSensors casts a list index to this type, so the values
    /// follow in numeric order.
    /// </summary>
    public enum SensorOperationType
    {
        Inactive = 0,
        TxRx = 1,
        Tx = 2,
        Rx = 3,
    }
}
