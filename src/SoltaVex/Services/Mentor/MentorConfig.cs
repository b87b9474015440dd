using System;
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Settings handed to Mentor.Setup. onBeforeSendEvent sees each event's data just before a
    /// logger sends it, so it can patch values that were not known when the event was built.
    /// </summary>
    public class MentorConfig
    {
        public bool showDebugEvents;
        public bool showEventResponse;
        public bool isDevGame;
        public string clientVersion;
        public string appId;
        public string platform;
        public string appSecret;
        public Action<Hashtable> onBeforeSendEvent;
    }
}
