using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// Base of every analytics event. Subclasses add their fields in AddEventData and call the base
    /// first; Mentor puts the result under "data", next to the event name and the user stats.
    /// </summary>
    public abstract class MentorEvent
    {
        private readonly string _eventName;

        public string eventName
        {
            get { return _eventName; }
        }

        protected MentorEvent(string eventName)
        {
            _eventName = eventName;
        }

        public virtual void AddEventData(Hashtable data)
        {
        }
    }
}
