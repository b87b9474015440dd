/*
 * Declares the context that equations resolve names against. Plain variables resolve by name, and
 * variables of a named object resolve by object and variable. Both return doubles, and events fire
 * as variables and objects are added or removed.
 */
using System;
using System.Collections.Generic;

namespace SoltaVex.Frameworks.Rawhide
{
    public interface IRawhideEquationContext
    {
        event Action<IRawhideEquationContext, string> onAddVariable;
        event Action<IRawhideEquationContext, string> onRemoveVariable;
        event Action<IRawhideEquationContext, string> onAddObject;
        event Action<IRawhideEquationContext, string> onRemoveObject;
        IEnumerable<string> variableIdentifiers { get; }
        IEnumerable<string> objectIdentifiers { get; }
        double Resolve(string variableIdentifier);
        double Resolve(string objectIdentifier, string variableIdentifier);
    }
}
