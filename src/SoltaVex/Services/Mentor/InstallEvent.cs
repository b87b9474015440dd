/*
 * Builds an analytics event of type "install" that carries the kind of install.
 */
using System.Collections;

namespace SoltaVex.Services.Mentor
{
    public class InstallEvent : MentorEvent
    {
        public enum InstallType
        {
            New = 0,
        }

        protected InstallType _installType;

        public InstallEvent(InstallType installType) : base("install")
        {
            _installType = installType;
        }

        public override void AddEventData(Hashtable data)
        {
            base.AddEventData(data);
            // ToString sends the enum member's name, e.g. "New", not its number 0.
            data["install_type"] = _installType.ToString();
        }
    }
}
