/*
 * Declares the callback type that receives a SwitchStack and its boolean value.
 */
namespace SoltaVex.Core
{
    public delegate void SwitchStackSwitched(SwitchStack stack, bool value);
}
