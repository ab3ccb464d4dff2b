namespace BrimeLor
{
    /// <summary>
    /// A tab that takes the records of a driver. SetFormat runs once, when the tab is added.
    /// </summary>
    public interface ISensorDataReciver
    {
        void SetFormat(SensorDataFormat format);
        void Add(SensorData data);
    }
}
