// Stand-in for WindowsBase's DispatcherTimer, which no Linux .NET has: only the members that
// src/SoundController.cs uses.
namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        /// <summary>
        /// Nothing in the demo starts the timer, so there is never a tick to stop.
        /// </summary>
        public void Stop()
        {
        }
    }
}
