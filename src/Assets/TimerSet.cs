/*
 * Keeps named timers whose Percentage moves between 0 and 1 over time. TimerSet stores them in a
 * dictionary, and its Update advances each one whose StartTime is not −1; Percentage changes only
 * when that is called. Timer holds the shared state and transitions, LinearTimer ramps up or down,
 * ReverseLinearTimer counts from 1 to 0 and SmoothTimer eases from 0 to 1. New timers begin in the
 * unused state with StartTime set, so a LinearTimer waits for Start while the other two count at
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

/* It may seem a bit strange to have a class solely for remembering and keeping track of lists
 * of timers, but it helps to keep this stuff neatly packaged away somewhere you wont have to worry about
 * it again.
 */
public class TimerSet {
    public Dictionary<string, Timer> Timers = new Dictionary<string, Timer>();

    /// <summary>
    /// Returns null for an unknown name instead of throwing.
    /// </summary>
    public Timer GetTimer(string s) {
        if (Timers.ContainsKey(s)) {
            return Timers[s];
        }
        return null;
    }

    /// <summary>
    /// Stopped or finished timers have StartTime −1 and are skipped.
    /// </summary>
    public void Update() {
        foreach (KeyValuePair<string, Timer> T in Timers) {
            if (T.Value.StartTime != -1) {
                T.Value.Update();
            }
        }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate name; the new LinearTimer stays
    /// unused until Start is called.
    /// </summary>
    public LinearTimer AddLinear(string Name, float Duration) {
        LinearTimer T = new LinearTimer(Duration);

        Timers.Add(Name, T);

        return T;
    }

    public ReverseLinearTimer AddReverse(string Name, float Duration) {
        ReverseLinearTimer T = new ReverseLinearTimer(Duration);

        Timers.Add(Name, T);

        return T;
    }

    public SmoothTimer AddSmooth(string Name, float Duration) {
        SmoothTimer T = new SmoothTimer(Duration);

        Timers.Add(Name, T);

        return T;
    }

    /// <summary>
    /// Get-or-create: an existing timer of any type is returned untouched, while a new one is
    /// linear and started immediately.
    /// </summary>
    public Timer LinearTiming(string Name, float Duration) {
        if (Timers.ContainsKey(Name)) {
            return Timers[Name];
        } else {
            Timer T = new LinearTimer(Duration);
            Timers.Add(Name, T);
            T.Start();
            return T;
        }
    }

    public void KillTimer(string Name) {
        Timers.Remove(Name);
    }

    public void StartSection(string Name, Timer T) {
        Timers.Add(Name, T);
    }
    
    /// <summary>
    /// Restarts a falling pass from 1 unless already falling; unknown names are ignored.
    /// </summary>
    public void Reverse(string Name, float Duration) {
        if (Timers.ContainsKey(Name)) {
            Timer T = Timers[Name];
            if (T.State != Timer.TimerState.falling) {
                T.Reverse();
            }
        }
    }

    /// <summary>
    /// True whenever the name is registered.
    /// </summary>
    public bool DrawSection(string Name) {
        if (Timers.ContainsKey(Name)) {
            return true;
        } else {
            return false;
        }
    }

    public Timer this[string s] {
        get {
            return GetTimer(s);
        }
    }
}

abstract public class Timer {
    public enum TimerState { unused = 0, rising = 1, high = 2, falling = 3, low = 4 };
    public float Percentage;
    public TimerState State;
    public float StartTime = -1;
    public float Duration = 1;

    /// <summary>
    /// Only the low state counts as not started, so a newly constructed (unused) timer reports
    /// true.
    /// </summary>
    public bool HasStarted {
        get {
            if (State == TimerState.low) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// True at either end of the ramp, high or low.
    /// </summary>
    public bool HasFinished {
        get {
            if (State == TimerState.high) {
                return true;
            } else if (State == TimerState.low) {
                return true;
            }
            return false;
        }
    }

    public void Start() {
        State = TimerState.rising;
        Percentage = 0f;
        StartTime = Time.time;
    }

    public void Stop() {
        State = TimerState.high;
        Percentage = 1f;
        StartTime = -1;
    }

    /// <summary>
    /// Resumes rising from the current value by backdating StartTime: Percentage 0.25 with Duration
    /// 2 sets StartTime to now − 0.5, so a LinearTimer continues at 0.25.
    /// </summary>
    public void Upwards() {
        if (State != TimerState.high && State != TimerState.rising && Percentage != 1.0f) {
            State = TimerState.rising;
            StartTime = Time.time - Percentage * Duration;
        }
    }

    /// <summary>
    /// Mirror of Upwards: Percentage 0.75 with Duration 2 gives StartTime now − 0.5, and the
    /// falling formula yields 1 − 0.25 = 0.75.
    /// </summary>
    public void Downwards() {
        if (State != TimerState.low && State != TimerState.falling && Percentage != 0.0f) {
            State = TimerState.falling;
            StartTime = Time.time - (1f - Percentage) * Duration;
        }
    }

    public void Reset() {
        State = TimerState.low;
        Percentage = 0;
        StartTime = -1;
    }

    /// <summary>
    /// Starts falling from 1 at the current time, whatever the previous state.
    /// </summary>
    public void Reverse() {
        State = TimerState.falling;
        Percentage = 1f;
        StartTime = Time.time;
    }

    abstract public bool Update();
}

public class LinearTimer: Timer {
    public LinearTimer(float Dur) {
        Duration = Dur;
        StartTime = Time.time;
    }

    /// <summary>
    /// Returns false while StartTime is −1. Otherwise true marks a completed rise, a fall still
    /// above zero, or a state it does not advance such as unused; a running rise and low return
    /// false. Duration 2 started at time 10 reads 0.5 at 11.
    /// </summary>
    override public bool Update() {
        if (StartTime == -1) {
            return false;
        }

        if (State == TimerState.rising) {
            Percentage = (Time.time - StartTime) / Duration;
            // Percentage keeps its overshoot here, e.g. 1.02, rather than being set to exactly 1.
            if (Percentage >= 1f) {
                StartTime = -1;
                State = TimerState.high;
                return true;
            }
            return false;
        } else if (State == TimerState.falling) {
            Percentage = 1f - (Time.time - StartTime) / Duration;
            if (Percentage <= 0f) {
                State = TimerState.low;
                StartTime = -1;
                return false;
            }
            return true;
        } else if (State == TimerState.low) {
            return false;
        }

        return true;
    }
}

public class ReverseLinearTimer: Timer {
    public ReverseLinearTimer(float Dur) {
        Duration = Dur;
        StartTime = Time.time;
    }

    override public bool Update() {
        if (StartTime == -1) {
            return false;
        }

        // Counts down from 1 regardless of State: with Duration 4, one second in gives 0.75; at or
        // below zero it reports high and stops.
        Percentage = 1f - (Time.time - StartTime) / Duration;

        if (Percentage <= 0) {
            State = TimerState.high;
            StartTime = -1;
            return true;
        }
        return false;
    }
}

public class SmoothTimer: Timer {
    public bool Done;

    public SmoothTimer(float Dur) {
        Duration = Dur;
        StartTime = Time.time;
    }

    override public bool Update() {
        if (StartTime == -1) {
            return false;
        }

        // SmoothStep clamps its input, so Percentage eases from 0 and reaches exactly 1 once
        // Duration has passed.
        Percentage = Mathf.SmoothStep(0, 1, ((Time.time - StartTime) / Duration));

        if (Percentage >= 1) {
            State = TimerState.high;
            StartTime = -1;
            return true;
        }
        return false;
    }
}
