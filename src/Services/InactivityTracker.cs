/*
 * Reports whether the time since the last recorded activity has reached an optional timeout, using
 * a monotonic timestamp. A null timeout never expires.
 */
namespace BrariZa.Services;

public sealed class InactivityTracker
{
    private readonly TimeProvider _clock;
    public TimeSpan? Timeout { get; set; }
    private long _lastActivity;

    public InactivityTracker(TimeSpan? timeout, TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        Timeout = timeout;
        RecordActivity();
    }

    public void RecordActivity() => _lastActivity = _clock.GetTimestamp();
    public bool IsExpired => Timeout is { } timeout && _clock.GetElapsedTime(_lastActivity) >= timeout;
}
