#pragma warning disable 0649
using System.Collections;
using UnityEngine;

/// <summary>
/// The wallet of the game screen. It slides in while premium currency may be spent or received,
/// and when premium currency is spent with a powerup targeted, a burst of coins flies from the
/// wallet to that powerup; the powerup is applied once the burst has landed.
/// </summary>
public class GameWalletDisplay : WalletDisplay
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private int _maxCoinsInBurst = 15;
	[SerializeField]
	private float _coinInterval = 0.03f;
	[SerializeField]
	private float _coinFlightDuration = 0.5f;

	private PowerupDisplay _targetPowerup;
	private bool _isShown;
	private int _coinsInFlight;

	public PowerupDisplay targetPowerup { set { _targetPowerup = value; } }

	public bool isShowingCoinBurst { get { return _coinsInFlight > 0; } }

	public void SlideIn()
	{
		if (_isShown)
			return;
		_isShown = true;
		_animator.Play("SlideIn");
	}

	public void SlideOut()
	{
		if (!_isShown)
			return;
		_isShown = false;
		_animator.Play("SlideOut");
	}

	private void OnEnable()
	{
		Inventory.instance.GetCurrency(CurrencyType.Premium).onSpend += PremiumSpent;
	}

	private void OnDisable()
	{
		Inventory.instance.GetCurrency(CurrencyType.Premium).onSpend -= PremiumSpent;
		// Coroutines stop with the object, so a burst cut short no longer holds up the powerup.
		_coinsInFlight = 0;
	}

	/// <summary>
	/// One coin per unit spent, up to _maxCoinsInBurst; the coins come from the pool GameController
	/// creates.
	/// </summary>
	private void PremiumSpent(Currency currency, CurrencyEventArgs e)
	{
		if (_targetPowerup == null)
			return;

		int coins = Mathf.Clamp(-e.adjustment.delta, 1, _maxCoinsInBurst);
		_coinsInFlight += coins;
		for (int i = 0; i < coins; i++)
			StartCoroutine(FlyCoin(i * _coinInterval, _targetPowerup.transform.position));
	}

	private IEnumerator FlyCoin(float delay, Vector3 destination)
	{
		yield return new WaitForSeconds(delay);

		GameObject coin = GameObjectPooler.instance.GetObject("POOL_PremiumBurstItems");
		Vector3 start = premiumCollectionTarget.position;
		float t = 0f;
		while (t < 1f)
		{
			coin.transform.position = Vector3.Lerp(start, destination, t);
			yield return null;
			t += Time.deltaTime / _coinFlightDuration;
		}

		coin.SetActive(false);
		_coinsInFlight--;
	}
}
