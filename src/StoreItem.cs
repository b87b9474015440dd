using System;
using UnityEngine;

/// <summary>
/// One kind of thing a store pack holds. Packs keep their items in SerializableTypedReference, so a
/// kind is a [Serializable] subclass named in the content JSON.
/// </summary>
[Serializable]
public abstract class StoreItem
{
    /// <summary>
    /// The store icon for this type of item.
    /// </summary>
    public abstract Sprite iconSprite { get; }

    /// <summary>
    /// The count shown beside the icon.
    /// </summary>
    public abstract string countText { get; }

    /// <summary>
    /// Give the inventory item contents to the player.
    /// </summary>
    /// <param name="deferred">True if this is held back until ShowFeedback has shown it.</param>
    public abstract void Give(bool deferred = false);

    /// <summary>
    /// Gives what Give(true) held back.
    /// </summary>
    protected abstract void ProcessDeferredGift();

    /// <summary>
    /// Shows the item to the player; once the dialog is dismissed the deferred gift is given and
    /// onComplete runs.
    /// </summary>
    public void ShowFeedback(Action onComplete)
    {
        GetItemDialog.Show(this, () =>
        {
            ProcessDeferredGift();
            onComplete();
        });
    }
}
