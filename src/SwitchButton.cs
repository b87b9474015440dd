using System;
using SoltaVex.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// An on/off button. A tap flips it and raises onToggle with the new value; setting isOn from code
/// only changes what it shows. The SwitchStack shows the on or off graphics.
/// </summary>
[RequireComponent(typeof(Button))]
public class SwitchButton : MonoBehaviour
{
	[Serializable]
	public class ToggleEvent : UnityEvent<bool> { }

	[SerializeField]
	private SwitchStack _switchStack;

	public ToggleEvent onToggle = new ToggleEvent();

	public bool isOn
	{
		get { return _switchStack.isOn; }
		set { _switchStack.isOn = value; }
	}

	private void Awake()
	{
		GetComponent<Button>().onClick.AddListener(Toggle);
	}

	private void Toggle()
	{
		isOn = !isOn;
		onToggle.Invoke(isOn);
	}
}
