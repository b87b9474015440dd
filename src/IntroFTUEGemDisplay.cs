/*
 * Sets up one gem slot in the intro goal row: the checkmark shows when complete, the gem sprite is
 * drawn at the given alpha, and highlight and rotation are both on only for the highlighted slot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntroFTUEGemDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject _checkmark = null;

    [SerializeField]
    private Image _gemIcon = null;

    [SerializeField]
    private GameObject _highlight = null;

    [SerializeField]
    private RotatingMotion _rotation = null;

    public void Initialize(Sprite gem, bool isComplete, bool isHighlighted, float opacity)
    {
        _checkmark.SetActive(isComplete);
        _gemIcon.sprite = gem;
        // Opacity sets only the alpha, from 0 to 1; RGB stays white so the sprite keeps its own
        // colours.
        _gemIcon.color = new Color(1f, 1f, 1f, opacity);
        _highlight.SetActive(isHighlighted);
        _rotation.enabled = isHighlighted;
    }
}
