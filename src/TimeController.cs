using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps things that change with time (lives regeneration, roost repeaters) up to date. A
/// registered object is told the time that passed since its saved lastUpdateTime: at once when it
/// registers, which catches up the time the game was closed, and then every frame. Also times
/// named spans for analytics. Created on first use, on an object that survives scene loads.
/// </summary>
public class TimeController : MonoBehaviour
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static TimeController _instance;
    public static TimeController instance
    {
        get
        {
            if (_instance == null)
            {
                var host = new GameObject("TimeController");
                DontDestroyOnLoad(host);
                _instance = host.AddComponent<TimeController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC: the device clock read at launch (and on resume) plus the time
    /// the game has run since.
    /// </summary>
    public static double currentTimeStamp => instance._clockAtStartup + Time.realtimeSinceStartup;

    private static Dictionary<string, float> _timers = new Dictionary<string, float>();

    private double _clockAtStartup;
    private HashSet<IPersistOverTime> _persistentObjects = new HashSet<IPersistOverTime>();

    private void Awake()
    {
        ReadClock();
    }

    private void OnApplicationPause(bool paused)
    {
        // The time spent in the background counts, whatever the platform's realtime clock did.
        if (!paused)
            ReadClock();
    }

    private void Update()
    {
        foreach (var persistentObject in _persistentObjects.ToList())
        {
            UpdateTime(persistentObject);
        }
    }

    private void ReadClock()
    {
        _clockAtStartup = (DateTime.UtcNow - UnixEpoch).TotalSeconds - Time.realtimeSinceStartup;
    }

    private static void UpdateTime(IPersistOverTime persistentObject)
    {
        double now = currentTimeStamp;
        persistentObject.UpdateTime(now - persistentObject.lastUpdateTime);
        persistentObject.lastUpdateTime = now;
    }

    /// <summary>
    /// Registering an object twice has no effect; it is updated once a frame.
    /// </summary>
    public void RegisterPersistentObject(IPersistOverTime persistentObject)
    {
        if (_persistentObjects.Add(persistentObject))
            UpdateTime(persistentObject);
    }

    public void UnregisterPersistentObject(IPersistOverTime persistentObject)
    {
        _persistentObjects.Remove(persistentObject);
    }

    /// <summary>
    /// For example 3725 seconds shows "1:02:05" and 65 seconds "1:05".
    /// </summary>
    public static string FormatClockDisplay(double seconds)
    {
        var time = TimeSpan.FromSeconds(seconds);
        return time.TotalHours >= 1
            ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
            : string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
    }

    public static void StartTimer(string name)
    {
        _timers[name] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The time since StartTimer(name) in units of accuracy (e.g. milliseconds for MS), or 0 when
    /// that timer was never started.
    /// </summary>
    public static double GetAndDestroyTimer(string name, TimerAccuracy accuracy)
    {
        float startTime;
        if (!_timers.TryGetValue(name, out startTime))
            return 0;

        _timers.Remove(name);
        return (double)(Time.realtimeSinceStartup - startTime) * (int)accuracy;
    }
}
