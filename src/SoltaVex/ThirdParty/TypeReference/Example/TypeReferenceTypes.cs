/*
 * Declares an example greeting interface and the options for grouping classes in a type list.
 */
namespace SoltaVex.ThirdParty.TypeReference.Example
{
    public interface IGreetingLogger
    {
        void LogGreeting();
    }
}

namespace SoltaVex.ThirdParty.TypeReferences
{
    public enum ClassGrouping
    {
        None = 0,
        ByNamespace = 1,
        ByNamespaceFlat = 2,
        ByAddComponentMenu = 3,
    }
}
