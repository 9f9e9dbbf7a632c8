/*
 * Locks the session after inactivity. A one-second timer and every input message both check
 * whether the tracker's timeout has passed, and input messages also record activity.
 */
using System.Windows.Forms;

namespace BrariZa.Services;

public sealed class SessionLockMonitor : IMessageFilter, IDisposable
{
    private readonly InactivityTracker _tracker;
    private readonly Action _lock;
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 1000 };
    private bool _disposed;

    public SessionLockMonitor(TimeSpan? timeout, Action lockSession)
    {
        _tracker = new InactivityTracker(timeout);
        _lock = lockSession;
        _timer.Tick += (_, _) => CheckTimeout();
        Application.AddMessageFilter(this);
        _timer.Start();
    }

    public void Configure(TimeSpan? timeout)
    {
        _tracker.Timeout = timeout;
        // Activity is recorded here so that a new timeout counts from this moment.
        _tracker.RecordActivity();
    }

    public void CheckTimeout()
    {
        if (!_disposed && _tracker.IsExpired)
            _lock();
    }

    public bool PreFilterMessage(ref Message m)
    {
        if (!_disposed && ((m.Msg is >= 0x0100 and <= 0x0109) || (m.Msg is >= 0x0200 and <= 0x020E)))
        {
            // Expiry is checked before activity is recorded, so input that arrives after the
            // timeout locks the session instead of resetting the idle time. If the lock disposed
            // this monitor, the message is consumed.
            CheckTimeout();
            if (_disposed) return true;
            _tracker.RecordActivity();
        }

        return false;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _timer.Stop();
        _timer.Dispose();
        Application.RemoveMessageFilter(this);
    }
}
