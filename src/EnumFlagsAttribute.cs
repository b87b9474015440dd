using UnityEngine;

/// <summary>
/// Marks a [Flags] enum field that the inspector edits as a mask, so several values can be
/// picked at once. It carries no data.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
