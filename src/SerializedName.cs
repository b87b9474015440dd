/*
 * An attribute that attaches a serialized name to a field.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field)]
public class SerializedName : Attribute
{
	public string name { get; private set; }

	public SerializedName(string name)
	{
		this.name = name;
	}
}
