using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class SmokeTests : AppTest
    {
        [Fact]
        public void IdleScreen()
        {
            Assert.Equal("25", Find<Android.Widget.TextView>("minutesTextView").Text);
            Tap("startButton");
            Assert.True(Timer.InProgress);
        }
    }
}
