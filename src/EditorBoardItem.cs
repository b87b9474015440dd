/*
 * Shows a board item icon that switches between the normal and outline sprites of its
 * ItemSpriteSet, and exposes the int value passed to Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorBoardItem : MonoBehaviour
{
    // ------------------
    // Reference Data
    // ------------------

    [SerializeField] private Image _icon = null;
    private ItemSpriteSet _sprites;

    // ------------------
    // Member Data
    // ------------------

    private int _value;
    public int value { get { return _value; } }

    //-------------------------------------------------

    public void Initialize(int value, ItemSpriteSet set)
    {
        _value = value;
        _sprites = set;

        // Every item starts on the normal sprite. Initialize must run before Outline or Revert,
        // because both read _sprites.
        Revert();
    }

    public void Outline()
    {
        _icon.sprite = _sprites.outline;
    }

    public void Revert()
    {
        _icon.sprite = _sprites.normal;
    }
}
