/*
 * Declares a logging delegate with a defer flag and a hook that takes event data as a Hashtable,
 * plus a source of user stats.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    public interface ILoggerDelegate
    {
        bool deferSendingEvents { get; }
        void BeforeSendEventData(Hashtable eventData);
    }

    public interface IMentorUserData
    {
        Hashtable GetUserStats();
    }
}
