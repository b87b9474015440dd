#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD panel listing the gems in value order: those up to the highlighted value are shown, the rest
/// as silhouettes. The player toggles it open and shut unless it is locked; Open still works while
/// locked, so sequences and the new gem display can drive it.
/// </summary>
public class GemLegend : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;
	/// <summary>
	/// One per gem value; value 1 is gems[0].
	/// </summary>
	[SerializeField]
	private List<Image> _gems = new List<Image>();

	private bool _isOpen;
	private bool _isLocked;

	public bool isOpen { get { return _isOpen; } }
	public bool isLocked { get { return _isLocked; } }
	public List<Image> gems { get { return _gems; } }

	private void Start()
	{
		UpdateGemHighlights(-1);
	}

	/// <summary>
	/// -1 highlights up to the highest gem value the player has made.
	/// </summary>
	public void UpdateGemHighlights(int highestValue)
	{
		if (highestValue == -1)
			highestValue = PlayerProgress.instance.highestGemValueMade;

		for (int i = 0; i < _gems.Count; i++)
		{
			ItemSpriteSet spriteSet = Main.instance.GetItemSpriteSet(i + 1);
			_gems[i].sprite = (i + 1 <= highestValue) ? spriteSet.normal : spriteSet.silhouette;
		}
	}

	public void Lock(bool locked)
	{
		_isLocked = locked;
	}

	public void Toggle()
	{
		if (!_isLocked)
			Open(!_isOpen);
	}

	/// <summary>
	/// onComplete runs once the open or close animation ends, or at once when there is nothing to
	/// play.
	/// </summary>
	public void Open(bool open, Action onComplete = null)
	{
		if (open == _isOpen || !gameObject.activeInHierarchy)
		{
			_isOpen = open;
			if (onComplete != null)
				onComplete();
			return;
		}

		_isOpen = open;
		StartCoroutine(_animator.PlayToCompletion(open ? "Open" : "Close", 0, onComplete));
	}
}
