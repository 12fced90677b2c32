// Stand-in for UserInactivityMonitoring (user idle detection). No input hook is available here, so
// the user counts as idle: Elapsed is raised every Interval ms while Enabled.
using System;
using System.Timers;

namespace UserInactivityMonitoring
{
    public enum MonitorType { LastInputMonitor, InputHook }

    public interface IInactivityMonitor : IDisposable
    {
        double Interval { get; set; }
        bool Enabled { get; set; }
        event ElapsedEventHandler Elapsed;
        /// <summary>Starts the idle countdown again.</summary>
        void Reset();
    }

    public static class MonitorCreator
    {
        public static IInactivityMonitor CreateInstance(MonitorType type) { return new TimerMonitor(); }

        class TimerMonitor : IInactivityMonitor
        {
            readonly Timer _timer = new Timer { AutoReset = true };
            public TimerMonitor() { _timer.Elapsed += (s, e) => { var h = Elapsed; if (h != null) h(this, e); }; }
            public double Interval { get { return _timer.Interval; } set { _timer.Interval = value; } }
            public bool Enabled { get { return _timer.Enabled; } set { _timer.Enabled = value; } }
            public event ElapsedEventHandler Elapsed;
            public void Reset() { if (_timer.Enabled) { _timer.Stop(); _timer.Start(); } }
            public void Dispose() { _timer.Dispose(); }
        }
    }
}
