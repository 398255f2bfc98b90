/*
 * Raises the UploadStatistics event with its Guid once a second, from construction until it is
 * disposed. Dispose and the finalizer both stop the timer and drop its reference, after which no
 * more events fire.
 */
using System;
using System.Timers;
using System.Runtime.CompilerServices;

namespace UploadHost
{
    public class TaskTimer : IDisposable
    {

        private System.Timers.Timer Timer;
        private Guid _id;

        public TaskTimer(Guid id)
        {
            _id = id;
            Timer = new System.Timers.Timer(1000);
            Timer.Enabled = false;
            Timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            // Starts in the constructor, before any handler can subscribe. The null check in
            // timer_Elapsed skips the ticks that arrive before then.
            Timer.Start();
        }

        public Guid ID
        {
            get { return _id; }
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Handlers run on a thread-pool thread, not on the thread that created the timer.
            if (UploadStatistics != null)
                UploadStatistics(_id);
        }

        public event UploadStatisticsEventHandler UploadStatistics;


        ~TaskTimer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Timer is nulled after the first call, so repeated Dispose calls do nothing.
            if (Timer != null)
            {
                Timer.Stop();
                Timer = null;
            }
        }
    }
}
