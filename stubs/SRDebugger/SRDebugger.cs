// Stand-in for SRDebugger (in-game debug console): the types src/SRDebugger/SRDebuggerTypes.cs names and does not declare. Nothing in src calls into them.
namespace SRDebugger
{
    public class BugReport
    {
    }

    public enum PinAlignment
    {
    }
}

namespace SRDebugger.Services
{
    public delegate void PinEntryCompleteCallback(bool validPinEntered);

    public interface IConsoleService
    {
    }
}
