using UnityEngine;

/// <summary>
/// Starts the animator's looping state at an offset into its cycle, so several copies of the same
/// animation do not move in unison. Parts of one character share an offset through SyncWith.
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatorOffset : MonoBehaviour {
	[SerializeField] private bool _randomizeOffset = true;
	[SerializeField, Range(0f, 1f)] private float _offset;

	void Awake() {
		if (_randomizeOffset) {
			_offset = Random.Range(0f, 1f);
		}
	}

	/// <summary>
	/// Applied on the first frame, to whatever state the animator was given when it was set up.
	/// One-shot states are left to play from their start.
	/// </summary>
	void Start() {
		var anim = GetComponent<Animator>();
		var state = anim.GetCurrentAnimatorStateInfo(0);
		if (state.loop) {
			anim.Play(state.shortNameHash, 0, _offset);
		}
	}

	/// <summary>
	/// Takes the other's offset, so both animators run their loops in step. Call before Start.
	/// </summary>
	public void SyncWith(AnimatorOffset other) {
		_offset = other._offset;
	}
}
