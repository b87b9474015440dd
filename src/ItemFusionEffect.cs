/*
 * Shows a set of flare and starburst objects and a sparkle burst whose size grows with an item
 * value. A coroutine then hides the whole effect once the sparkles stop.
 */
using UnityEngine;
using System.Collections;

class ItemFusionEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject _flare;
    [SerializeField]
    private GameObject _flareTiny;
    [SerializeField]
    private GameObject _flareSmall;
    [SerializeField]
    private GameObject _flareMedium;
    [SerializeField]
    private GameObject _flareBig;
    [SerializeField]
    private GameObject _starburst;
    [SerializeField]
    private GameObject _starburstSmall;
    [SerializeField]
    private GameObject _starburstBig;
    [SerializeField]
    private ParticleSystem _sparkles;

    /// <summary>
    /// Value 5 shows the tiny flare, and 6 the flare and small flare. Value 7 adds the small
    /// starburst. Value 8 shows the small and medium flares with the starburst, 9 swaps in the big
    /// starburst, and 10 uses the big flare and big starburst. Values below 5 show no flares.
    /// </summary>
    public void Initialize(int itemValue)
    {
        _flare.SetActive(itemValue == 6 || itemValue == 7);
        _flareTiny.SetActive(itemValue == 5);
        _flareSmall.SetActive(itemValue >= 6 && itemValue <= 10);
        _flareMedium.SetActive(itemValue == 8 || itemValue == 9);
        _flareBig.SetActive(itemValue == 10);

        _starburst.SetActive(itemValue == 8);
        _starburstSmall.SetActive(itemValue == 7);
        _starburstBig.SetActive(itemValue == 9 || itemValue == 10);

        var emission = _sparkles.emission;
        var burstCount =  emission.burstCount;
        // The sparkle system needs at least one burst, since only the first one is changed.
        ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[burstCount];
        emission.GetBursts(bursts);
        // Values 2, 3, 4 to 6 and 7 upward give 1, 2, 3 and 6 sparkles. Any other value, such as 0
        // or 1, gives none.
        short sparkleAmount = 0;

        if (itemValue == 2)
        {
            sparkleAmount = 1;
        }
        else if (itemValue == 3)
        {
            sparkleAmount =2;
        }
        else if (itemValue >= 4 && itemValue <= 6)
        {
            sparkleAmount = 3;
        }
        else if (itemValue >= 7)
        {
            sparkleAmount = 6;
        }
        bursts[0].minCount = bursts[0].maxCount = sparkleAmount;
        emission.SetBursts(bursts);        

        _sparkles.Restart();
    }

    /// <summary>
    /// Must be run with StartCoroutine. It checks once per frame.
    /// </summary>
    public IEnumerator CompletionCheck()
    {
        while (_sparkles.isPlaying)
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
