/*
 * An empty ScriptableObject type with no members of its own.
 */
using UnityEngine;

public class WorldBundleCreatorSettings : ScriptableObject
{
}
