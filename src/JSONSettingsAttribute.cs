/*
 * Marks a serialized path field with a display name and the settings type its JSON describes.
 */
using UnityEngine;
using System;

public class JSONSettingsAttribute : PropertyAttribute
{
  public string displayName { get; private set; }
  public Type type { get; private set; }

  public JSONSettingsAttribute(string displayName, Type type)
  {
    this.displayName = displayName;
    this.type = type;
  }
}
