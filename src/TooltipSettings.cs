/*
 * Groups the tooltip assets for board spaces, the goal HUD and powerup dragons. The first two use
 * mechanic text and the third uses powerup text.
 */
using UnityEngine;

[CreateAssetMenu]
public class TooltipSettings : ScriptableObject
{
	public MechanicTooltipSetting boardSpace{ get{ return _boardSpace; } }
	public MechanicTooltipSetting goalHUD{ get{ return _goalHUD; } }
	public PowerupTooltipSetting powerupDragon{ get{ return _powerupDragon; } }

	[SerializeField] private MechanicTooltipSetting _boardSpace;
	[SerializeField] private MechanicTooltipSetting _goalHUD;
	[SerializeField] private PowerupTooltipSetting _powerupDragon;
}
