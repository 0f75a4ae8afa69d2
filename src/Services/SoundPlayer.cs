using Android.App;
using Android.Media;

namespace Droid.PomodoroTimer.Services
{
    public class SoundPlayer
    {
        private MediaPlayer tickingPlayer;

        /// <summary>
        /// One player is kept: starting it again after it completed plays from the beginning.
        /// </summary>
        public void PlayTickingSound()
        {
            if (this.tickingPlayer == null)
            {
                this.tickingPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.ticking);
            }
            this.tickingPlayer.Start();
        }
    }
}
