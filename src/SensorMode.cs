namespace BrimeLor
{
    /// <summary>
    /// ConfigSensors lists values 0 to 3 by these names and binds the chosen value back.
    /// </summary>
    public enum SensorMode
    {
        Normal = 0,
        ShortRange = 1,
        Narrow_FOV = 2,
        Narrow_FOV_SR = 3,
        StatTgtReject = 4,
    }
}
