using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Receives every event Mentor builds. While its delegate defers sending, events wait here in
    /// order; once sending resumes they go out, each passed through BeforeSendEventData first. No
    /// analytics server is configured, so going out means writing the event as JSON to the log when
    /// the config asks for debug events.
    /// </summary>
    public class MentorLogger
    {
        private MentorConfig _config;
        private ILoggerDelegate _loggerDelegate;
        private readonly List<Hashtable> _pendingEvents = new List<Hashtable>();

        public void Initialize(MentorConfig config, ILoggerDelegate loggerDelegate)
        {
            _config = config;
            _loggerDelegate = loggerDelegate;
        }

        public void LogEvent(Hashtable eventData)
        {
            _pendingEvents.Add(eventData);
            if (!_loggerDelegate.deferSendingEvents)
            {
                SendPendingEvents();
            }
        }

        public void SendPendingEvents()
        {
            // Copied first, so an event logged from inside a send waits for the next call.
            Hashtable[] events = _pendingEvents.ToArray();
            _pendingEvents.Clear();
            for (int i = 0; i < events.Length; i++)
            {
                _loggerDelegate.BeforeSendEventData(events[i]);
                SendEvent(events[i]);
            }
        }

        protected virtual void SendEvent(Hashtable eventData)
        {
            if (_config != null && _config.showDebugEvents)
            {
                Debug.Log("[Mentor] " + JsonMapper.ToJson(eventData));
            }
        }
    }
}
