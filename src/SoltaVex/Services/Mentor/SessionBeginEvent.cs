/*
 * A mentor event named "sessionBegin" that adds no data of its own.
 */
namespace SoltaVex.Services.Mentor
{
    public class SessionBeginEvent : MentorEvent
    {
        public SessionBeginEvent() : base("sessionBegin")
        {
        }
    }
}
