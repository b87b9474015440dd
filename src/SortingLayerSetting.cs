using System;

/// <summary>
/// A sorting layer chosen in the inspector. LayerManager keys its layers by id, and renderers
/// take the name.
/// </summary>
[Serializable]
public class SortingLayerSetting
{
	public int id;
	public string name;
}
