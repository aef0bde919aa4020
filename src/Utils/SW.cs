using System;
using System.Diagnostics;

namespace DNA.Utils
{
    /// <summary>
    /// Starts timing on construction. For example, var t = SW.N; ... then t.ToString() gives
    /// something like "123ms".
    /// </summary>
    public class SW
    {
        private Stopwatch sw;
        public static SW N { get { return new SW(); } }
        public SW()
        {
            sw = Stopwatch.StartNew();
        }

        public override string ToString()
        {
            return $"{sw.ElapsedMilliseconds}ms";
        }
        public long ms
        {
            get
            {
                return sw.ElapsedMilliseconds;
            }
        }
    }
    [System.ComponentModel.DesignerCategory("Code")]
    public class TimerPlus : System.Timers.Timer
    {
        /// <summary>
        /// Local time of the next expected fire. It is set by Start and moved forward on each
        /// Elapsed while AutoReset is on.
        /// </summary>
        public DateTime m_dueTime;
        public TimerPlus()
        {
            this.Elapsed += new System.Timers.ElapsedEventHandler(this.ElapsedAction);
        }

        protected void Dispose()
        {
            this.Elapsed -= new System.Timers.ElapsedEventHandler(this.ElapsedAction);
            base.Dispose();
        }

        /// <summary>
        /// Goes negative once the due time passes with no refresh. For example, a one-shot 1000 ms
        /// timer reads about -500 half a second after it fired.
        /// </summary>
        public double TimeLeft
        {
            get
            {
                return (m_dueTime - DateTime.Now).TotalMilliseconds;
            }

        }

        /// <summary>
        /// Hides Start rather than overriding it. Starting through a System.Timers.Timer reference
        /// or through Enabled does not set the due time.
        /// </summary>
        public new void Start()
        {
            // save the due time so we can calculate how much
            // is left during the callback
            m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);
            base.Start();
        }

        // since this method is set as the timer callback,
        // we need to reset the due time in the callback,
        // so that we know how much time is left.
        void ElapsedAction(object sender, System.Timers.ElapsedEventArgs e)
        {
            // save the next time the timer will fire
            if (this.AutoReset )
            {
                m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);
            }
        }
    }
}
