/*
 * Spawns a RoostCharacter under a container when given a world bundle, freezes it on its idle
 * animation, scales it by whether it is a powerup dragon, and reapplies a tint every LateUpdate;
 * with no bundle it plays a disabled animation and turns itself off.
 */
using UnityEngine;

public class DragonInEgg : MonoBehaviour 
{
    [SerializeField]
    private Transform _dragonContainer;
    [SerializeField]
    private Animator _anim;
    [SerializeField]
    private float _roostDragonscale = 1.0f;
    [SerializeField]
    private float _powerupDragonscale = 1.5f;
	[SerializeField]
	private Color _tint = Color.black;

    private RoostCharacter _dragon;

    public RoostCharacter dragon
    {
        get { return _dragon; }
    }

    public void Initialize(WorldBundle worldBundle)
    {
        if (worldBundle != null)
        {
            _dragon = new GameObject().AddComponent<RoostCharacter>();
            _dragon.Initialize(worldBundle, _dragonContainer);
            _dragon.Play("Roost_Idle");
            _dragon.Pause();
            
            _dragonContainer.transform.localScale *= _dragon.isPowerupDragon ? _powerupDragonscale : _roostDragonscale;
        }
        else
        {
            GetComponent<Animator>().Play("Disabled");
            enabled = false;
        }
    }

	private void LateUpdate()
	{
		if (_dragon)
		{
			// LateUpdate runs after the frame's animation has been evaluated, so the tint is
			// applied on top of it every frame.
			_dragon.TintSprites(_tint);
		}
	}
}
