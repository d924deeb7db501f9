/*
 * Checks that PopupTimeSetting shows milliseconds as whole seconds, 1500 giving "1", and that its
 * default list starts at 3000 ms.
 */
using UIAudioFX;
using Xunit;

namespace UIAudioFX.Tests
{
    public class PopupTimeSettingTests
    {
        [Fact]
        public void ShowsWholeSecondsAndFallsBackToThreeSeconds()
        {
            Assert.Equal("3", new PopupTimeSetting(3000).ToString());
            Assert.Equal("1", new PopupTimeSetting(1500).ToString());
            Assert.Equal(3000, PopupTimeSetting.DefaultList[0].DurationMs);
        }
    }
}
