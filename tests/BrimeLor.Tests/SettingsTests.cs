using Xunit;

namespace BrimeLor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsTextRoundTripsByName()
        {
            var s = new BoardBase.SettingsBase("A")
            {
                ModeOfOperation = SensorMode.Narrow_FOV_SR,
                OperatingType = SensorOperationType.Rx,
                FSRSelected = 4000,
                GetAscan = true,
                STRSupported = true
            };
            string text = s.ToString();
            Assert.Contains("ModeOfOperation=Narrow_FOV_SR;", text);
            Assert.Contains("GetAscan=True;", text);
            Assert.DoesNotContain("STRSupported", text);

            var t = new BoardBase.SettingsBase("B");
            t.FromString("Unknown=1;" + text);
            Assert.Equal(SensorMode.Narrow_FOV_SR, t.ModeOfOperation);
            Assert.Equal(SensorOperationType.Rx, t.OperatingType);
            Assert.Equal(4000, t.FSRSelected);
            Assert.True(t.GetAscan);
            Assert.False(t.STRSupported);
            Assert.Equal(text, t.ToString());
        }
    }
}
