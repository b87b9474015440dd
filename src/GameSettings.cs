/*
 * A settings asset that exposes economy, FTUE and platform settings, each stored as a JSON content
 * path set in the inspector. The shared instance is loaded from Resources on first access and then
 * cached. Each getter goes through JSONSettingsProxy, which parses a path once and reuses that
 * object afterwards.
 */
using UnityEngine;

[CreateAssetMenu]
public class GameSettings : ScriptableObject
{
	private static GameSettings _mainCache;
  public static GameSettings main
  {
    get
    {
      if(_mainCache == null)
        _mainCache = Resources.Load<GameSettings>("Data/Common/Settings/GameSettings");
      return _mainCache;
    }
  }

	/// <summary>
	/// The attribute records a display name and the settings type whose JSON this path holds.
	/// </summary>
	[SerializeField, JSONSettings("Economy", typeof(EconomySettings))]
  private string _economySettingsContentPath;
	public EconomySettings economySettings { get { return JSONSettingsProxy.GetSettings<EconomySettings>(_economySettingsContentPath); } }

  [SerializeField, JSONSettings("FTUE", typeof(FTUESettings))]
  private string _ftueSettingsContentPath;
	public FTUESettings ftueSettings { get { return JSONSettingsProxy.GetSettings<FTUESettings>(_ftueSettingsContentPath); } }

	[SerializeField, JSONSettings("Platform", typeof(PlatformSettings))]
	private string _platformSettingsContentPath;
	public PlatformSettings platformSettings { get { return JSONSettingsProxy.GetSettings<PlatformSettings>(_platformSettingsContentPath); } }
}
