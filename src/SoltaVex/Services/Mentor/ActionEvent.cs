using System.Collections;

namespace SoltaVex.Services.Mentor
{
    /// <summary>
    /// A named player action; the value is left out when null.
    /// </summary>
    public class ActionEvent : MentorEvent
    {
        protected string _name;
        protected string _value;

        public ActionEvent(string name, string value) : base("action")
        {
            _name = name;
            _value = value;
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            data["name"] = _name;
            if (_value != null)
            {
                data["value"] = _value;
            }
        }
    }
}
