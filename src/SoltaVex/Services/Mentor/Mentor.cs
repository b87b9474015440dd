/*
 * Mentor is a lazily created singleton that builds each event's data and passes it to its loggers.
 * It also acts as their delegate: each logger asks it whether to defer and calls
 * BeforeSendEventData before sending. Setup should run before AddLogger, because each logger keeps
 * the config it was given when it was added.
 */
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Core;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// The analytics service. SendEvent builds the event's data (name, time, app details, the
    /// user's stats and the event's own fields) and hands it to every logger. While
    /// deferSendingEvents is set the loggers hold their events; clearing it sends them.
    /// </summary>
    public class Mentor : ILoggerDelegate
    {
        private static Mentor _instance;
        public static Mentor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Mentor();
                }
                return _instance;
            }
        }

        private MentorConfig _config;
        private IMentorUserData _userData;
        private bool _deferSendingEvents;
        private readonly List<MentorLogger> _loggers = new List<MentorLogger>();

        public bool deferSendingEvents
        {
            get { return _deferSendingEvents; }
            set
            {
                _deferSendingEvents = value;
                // Clearing the flag flushes every logger's queue. Setting it only holds back later
                // events.
                if (!value)
                {
                    for (int i = 0; i < _loggers.Count; i++)
                    {
                        _loggers[i].SendPendingEvents();
                    }
                }
            }
        }

        private Mentor() {}

        public void Setup(MentorConfig config, IMentorUserData userData)
        {
            _config = config;
            _userData = userData;
        }

        public T AddLogger<T>() where T : MentorLogger, new()
        {
            T logger = new T();
            // The logger keeps this config, so a later Setup does not reach loggers that already
            // exist.
            logger.Initialize(_config, this);
            _loggers.Add(logger);
            return logger;
        }

        public void SendEvent(MentorEvent mentorEvent)
        {
            Hashtable data = new Hashtable();
            // The event's own fields go into a separate table nested under "data", so a field
            // named "event" or "user" cannot overwrite the outer keys.
            mentorEvent.AddEventData(data);

            Hashtable eventData = new Hashtable();
            eventData["event"] = mentorEvent.eventName;
            eventData["timestamp"] = TimeUtils.GetUnixTimeStampInSeconds();
            // Before Setup, the app_id, platform and client_version keys are left out.
            if (_config != null)
            {
                eventData["app_id"] = _config.appId;
                eventData["platform"] = _config.platform;
                eventData["client_version"] = _config.clientVersion;
            }
            // The stats are read now; anything not known yet is patched in onBeforeSendEvent.
            eventData["user"] = _userData != null ? _userData.GetUserStats() : new Hashtable();
            eventData["data"] = data;

            // All loggers get the same Hashtable. With two loggers, onBeforeSendEvent runs twice
            // on it, and the second logger sees the first run's changes.
            for (int i = 0; i < _loggers.Count; i++)
            {
                _loggers[i].LogEvent(eventData);
            }
        }

        public void BeforeSendEventData(Hashtable eventData)
        {
            if (_config != null && _config.onBeforeSendEvent != null)
            {
                _config.onBeforeSendEvent(eventData);
            }
        }
    }
}
