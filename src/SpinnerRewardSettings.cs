/*
 * Asset holding a free and a paid spinner reward deck, each created empty so Unity can serialize
 * it.
 */
using UnityEngine;

[CreateAssetMenu()]
public class SpinnerRewardSettings : ScriptableObject
{
    public SpinnerRewardDeck freeDeck {
        get { return _freeDeck; }
    }

    public SpinnerRewardDeck paidDeck {
        get { return _paidDeck; }
    }

    [SerializeField] private SpinnerRewardDeck _freeDeck = new SpinnerRewardDeck();
    [SerializeField] private SpinnerRewardDeck _paidDeck = new SpinnerRewardDeck();
}
