/*
 * Counts down a set duration and shows what is left as days, hours, minutes and seconds. Game
 * events start, reset or set the clock, or hide it. Update subtracts the wall-clock time since the
 * last start from the remaining time stored at that start, writes the result to ClockText, and
 * raises tick when the unit chosen by TickMode changes. At zero it raises CountdownEnd and stops,
 * and pausing with StopCountdown stores what is left so a later start resumes from there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;

public class CountdownClock : MonoBehaviour
{

    public enum TickModeEnum
    {
        Disabled,
        Seconds,
        Minutes,
        Hours,
        Days
    }

    public char NumberSeparator = ':';
    public Text ClockText;
    public TickModeEnum TickMode;


    /// <summary>
    /// _countdownTime is the full set duration, _tempCountdownTime is the remaining time when the
    /// current run began, and _currCount is the remaining time shown.
    /// </summary>
    protected DateTime _countStartTime  = DateTime.Now;
    protected TimeSpan _countdownTime   = TimeSpan.FromSeconds(0);
    protected TimeSpan _tempCountdownTime = TimeSpan.FromSeconds(0);
    protected TimeSpan _currCount       = TimeSpan.FromSeconds(0);
    protected int _lastTick;

    protected bool _isStarted;

    protected void Start()
    {
        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    private void OnDestroy() {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    protected void Update()
    {
        bool countdownEnded = false;
        if (_isStarted)
        {
            // DateTime.Now is wall-clock time, so the countdown is unaffected by Time.timeScale.
            TimeSpan elapsedTime = DateTime.Now - _countStartTime;
            if (elapsedTime.TotalSeconds > 0)
            {
                // For example, 90 seconds left at start with 30 seconds elapsed gives 60 seconds,
                // shown as 00:00:01:00.
                _currCount = _tempCountdownTime - elapsedTime;
                // Overshoot is clamped to zero so the display never goes negative. CountdownEnd is
                // raised in the frame the clock reaches zero, and StopCountdown runs after that
                // frame's display and tick update.
                if (_currCount.TotalSeconds <= 0)
                {
                    countdownEnded = true;
                    _currCount = new TimeSpan(0,0,0,0);
                    Events.instance.Raise(new GameEvent("CountdownEnd"));
                    Debug.Log("TimeUp! Clock countdown reached.");
                }

                if (ClockText != null)
                {
                    ClockText.text = TimespanToString(_currCount, NumberSeparator);
                }

                UpdateTick();
            }

            if (countdownEnded)
            {
                StopCountdown();
            }
        }
    }

    protected void OnGameEvent(GameEvent e)
    {
        switch (e.EventName)
        {
            case "StartCountdown":
                StartCountdown();
                break;
            case "StopCountdown":
                // A StopCountdown event resets the clock to the full duration rather than pausing
                // it.
                ResetCountdown();
                break;
            case "SetCountdownTime":
                SetTime(e.EventParameter);
                break;
            case "PractiseMode":
                // All components share this GameObject's transform, so this scales the clock to
                // zero and hides it.
                Component[] items = GetComponents(typeof(Component));
                foreach (Component item in items)
                {
                    item.transform.localScale = Vector3.zero;
                }
                break;
        }
    }

    /// <summary>
    /// If the countdown is not started, start countdown 
    /// updating from when this method is used.
    /// </summary>
    public void StartCountdown()
    {
        Debug.Log("StartCountdown");
        if (!_isStarted)
        {
            _countStartTime = DateTime.Now;
            // -1 matches no unit value, so the first Update raises a tick at once unless TickMode
            // is Disabled.
            _lastTick = -1;
            if (ClockText != null)
            {
                ClockText.text = TimespanToString(_currCount, NumberSeparator);
            }
            _isStarted = true;
        }
    }

    public void ResetCountdown()
    {
        Debug.Log("StopCountdown");
        _isStarted = false;
        // Stops the clock and restores both the run start value and the display to the full
        // duration, then primes _lastTick from it.
        _tempCountdownTime = _countdownTime;
        _currCount = _countdownTime;

        if (ClockText != null)
        {
            ClockText.text = TimespanToString(_currCount, NumberSeparator);
        }

        SetTickMode(TickMode);
    }

    /// <summary>
    /// Updates the timespan and resets the countdown if it is running.
    /// It updates both actual time and UI.
    /// </summary>
    protected void UpdateCountdownTime(TimeSpan span)
    {
        Debug.Log("UpdateCountdownTime");
        // A running clock is reset and stopped first, so setting a new time never leaves it
        // running.
        if (_isStarted)
        {
            ResetCountdown();
        }
        _countdownTime = span;
        _tempCountdownTime = span;
        _currCount = span;

        SetTickMode(TickMode);

        if (ClockText != null)
        {
            ClockText.text = TimespanToString(_currCount, NumberSeparator);
        }
    }

    protected void SetTickMode(TickModeEnum tickMode)
    {
        Debug.Log("SetTickMode");
        TickMode = tickMode;
        switch (TickMode) {
            case TickModeEnum.Disabled:
                break;
            case TickModeEnum.Seconds:
                // Priming _lastTick with the current unit value avoids a tick for the value
                // already shown.
                _lastTick = _currCount.Seconds;
                break;
            case TickModeEnum.Minutes:
                _lastTick = _currCount.Minutes;
                break;
            case TickModeEnum.Hours:
                _lastTick = _currCount.Hours;
                break;
            case TickModeEnum.Days:
                _lastTick = _currCount.Days;
                break;
        }
    }

    /// <summary>
    /// Updates the timespan from a string time.
    /// </summary>
    protected void UpdateCountdownTime(string time)
    {
        Debug.Log("UpdateCountdownTime");
        try
        {
            // StringToTimespan logs bad text and returns a zero span rather than throwing, so that
            // case sets the clock to zero.
            UpdateCountdownTime(StringToTimespan(time, NumberSeparator));
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Updates the timespan from a string of the time in seconds.
    /// </summary>
    public void SetTime(string time)
    {
        Debug.Log("SetCountdownTime");
        // The parameter is a whole number of seconds; for example, "125" gives 00:00:02:05.
        // int.Parse throws on anything else.
        UpdateCountdownTime(TimeSpan.FromSeconds(int.Parse(time)));
    }

    /// <summary>
    /// Updates the timespan from a float value.
    /// </summary>
    public void SetDays(float days)
    {
        Debug.Log("SetDays");
        // Each setter keeps the other fields of the full duration and ignores values out of range.
        // The float is truncated, so 12.9 becomes 12.
        if (days >= 0 && days <= 99)
            UpdateCountdownTime(new TimeSpan((int)days, _countdownTime.Hours, _countdownTime.Minutes, _countdownTime.Seconds));
    }

    /// <summary>
    /// Updates the timespan from a float value.
    /// </summary>
    public void SetHours(float hours)
    {
        Debug.Log("SetHours");
        if (hours >= 0 && hours <= 23)
            UpdateCountdownTime(new TimeSpan(_countdownTime.Days, (int)hours, _countdownTime.Minutes, _countdownTime.Seconds));
    }

    /// <summary>
    /// Updates the timespan from a float value.
    /// </summary>
    public void SetMinutes(float minutes)
    {
        Debug.Log("SetMinutes");
        if (minutes >= 0 && minutes <= 59)
            UpdateCountdownTime(new TimeSpan(_countdownTime.Days, _countdownTime.Hours, (int)minutes, _countdownTime.Seconds));
    }

    /// <summary>
    /// Updates the timespan from a float value.
    /// </summary>
    public void SetSeconds(float seconds)
    {
        Debug.Log("SetSeconds");
        if (seconds >= 0 && seconds <= 59)
            UpdateCountdownTime(new TimeSpan(_countdownTime.Days, _countdownTime.Hours, _countdownTime.Minutes, (int)seconds));
    }

    /// <summary>
    /// Stops the countdown.
    /// </summary>
    public void StopCountdown()
    {
        Debug.Log("PauseCountdown");
        _isStarted = false;
        _tempCountdownTime = _currCount;
    }

    public static string TimespanToString(TimeSpan span, char separator)
    {
        // Each field is padded to two digits; for example, 1 day 2 h 3 min 4 s with ':' gives
        // 01:02:03:04. Day counts of 100 or more print in full.
        return string.Format("{0:D2}{1}{2:D2}{3}{4:D2}{5}{6:D2}", span.Days, separator, span.Hours, separator, span.Minutes, separator, span.Seconds);
    }

    /// <summary>
    /// Updates the tick.
    /// </summary>
    protected void UpdateTick()
    {
        int currentTick = _lastTick;
        switch (TickMode)
        {
            case TickModeEnum.Disabled:
                return;
            case TickModeEnum.Seconds:
                currentTick = _currCount.Seconds;
                break;
            case TickModeEnum.Minutes:
                currentTick = _currCount.Minutes;
                break;
            case TickModeEnum.Hours:
                currentTick = _currCount.Hours;
                break;
            case TickModeEnum.Days:
                currentTick = _currCount.Days;
                break;
        }

        // Only the chosen field is compared, so a Seconds tick fires once per second, and a change
        // such as 00:01:00 to 00:00:59 also counts.
        if (_lastTick != currentTick)
        {
            _lastTick = currentTick;
            Events.instance.Raise(new GameEvent("tick", TimespanToString(_currCount, NumberSeparator)));
        }
    }

    /// <summary>
    /// Expects exactly four separated integers, days:hours:minutes:seconds, with hours from 0 to 23
    /// and minutes and seconds from 0 to 59. Anything else yields a zero TimeSpan.
    /// </summary>
    public static TimeSpan StringToTimespan(string text, char separator)
    {
        string[] timeSplit = text.Split(separator);
        if (timeSplit.Length == 4)
        {
            int[] fields = new int[4];
            for (int i = 0; i < 4; i++)
            {
                if (!Int32.TryParse(timeSplit[i], out fields[i]))
                {
                    Debug.LogError("Wrong time format");
                    return default(TimeSpan);
                }
            }

            if (fields[0] >= 0 && fields[1] >= 0 && fields[1] <= 23 && fields[2] >= 0 && fields[2] <= 59 && fields[3] >= 0 && fields[3] <= 59)
            {
                return new TimeSpan(fields[0], fields[1], fields[2], fields[3]);
            }
        }

        Debug.LogError("Wrong time format");
        return default(TimeSpan);
    }

}
