using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// location and detail are optional and left out of the data when null; reason says why the
    /// session ended, e.g. "appPaused" or "appQuit".
    /// </summary>
    public class SessionEndEvent : MentorEvent
    {
        protected string _location;
        protected string _detail;
        protected string _reason;

        public SessionEndEvent(string location, string detail, string reason) : base("sessionEnd")
        {
            _location = location;
            _detail = detail;
            _reason = reason;
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            if (_location != null)
            {
                data["location"] = _location;
            }
            if (_detail != null)
            {
                data["detail"] = _detail;
            }
            data["reason"] = _reason;
        }
    }
}
