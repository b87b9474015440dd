using UnityEngine;

/// <summary>
/// Marks a SortingLayerSetting field that the inspector fills from a list of the project's
/// sorting layers. It carries no data.
/// </summary>
public class SortingLayerAttribute : PropertyAttribute
{
}
