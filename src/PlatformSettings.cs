/*
 * Stores inspector-set store links; storeLink always returns the Android one.
 */
using UnityEngine;

public class PlatformSettings : ScriptableObject
{
  [SerializeField]
  private string _iOSStoreLink;

  [SerializeField]
  private string _androidStoreLink;

  public string storeLink { get { return _androidStoreLink; } }
}
