/*
 * Base for editor components: DataChange raises onDataChange with null args, and RestrictToRange
 * clamps an int in place between min and max inclusive, e.g. 12 with 0 to 10 becomes 10.
 */
using System;
using UnityEngine;

public class LevelEditorComponent : MonoBehaviour
{
	public EventHandler<EventArgs> onDataChange;

	protected void DataChange()
	{
		if (onDataChange != null){onDataChange(this, null);}
	}
	
	protected void RestrictToRange(ref int value, int min, int max)
	{
		if (value < min){value = min;}
		else if (value > max){value = max;}
	}
}
