using UnityEngine;

/// <summary>
/// Marks a serialized field that the inspector shows but does not let anyone edit. It carries no
/// data.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
