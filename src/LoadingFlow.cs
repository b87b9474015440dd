/*
 * Holds callbacks, a wait condition, a progress source and a minimum wait time.
 */
using System;
using UnityEngine;

public class LoadingFlow
{
	public Action onFadedIn;
	public Action onLoadComplete;
	public Action onFadedOut;
	public Func<bool> waitUntil;
	public Func<float> getProgress;
	public float minWaitTime;
}
