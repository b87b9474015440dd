/*
 * Shows a one-shot combo reward popup. Initialize activates the object, restarts its particles,
 * fills the score and currency labels and starts a coroutine. That coroutine plays the "Callout"
 * animation to its end, then clears the particles and hides the object again until the next
 * Initialize.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ComboCompleteCallout : MonoBehaviour
{
    [SerializeField]
    private Animator _anim = null;

    [SerializeField]
    private ParticleSystem _particles = null;

    [SerializeField]
    private TextMeshProUGUI _scoreText = null;

    [SerializeField]
    private Image _currencyImage = null;

    [SerializeField]
    private TextMeshProUGUI _currencyText = null;

    public void Initialize(int scoreBonus, CurrencyType currencyBonusType, int currencyBonusAmount)
    {
        gameObject.SetActive(true);
        _particles.Simulate(0f, withChildren:true, restart:true);

        // A zero or negative bonus leaves the label empty; a bonus of 250 shows "Bonus Points:
        // 250".
        _scoreText.text = scoreBonus > 0 ? ("Bonus Points: " + scoreBonus.ToString()) : string.Empty;
        // The image is shown only for a valid currency with a positive amount, and the amount
        // label reads this same flag, so icon and text show or hide together.
        _currencyImage.enabled = currencyBonusType.IsValid() && currencyBonusAmount > 0;
        _currencyImage.sprite = UISettings.instance.GetSpriteForCurrency(currencyBonusType);
        _currencyText.text = _currencyImage.enabled ? ("x" + currencyBonusAmount.ToString()) : string.Empty;

        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        yield return StartCoroutine(_anim.PlayToCompletion("Callout"));

        _particles.Clear();
        gameObject.SetActive(false);
    }
}
