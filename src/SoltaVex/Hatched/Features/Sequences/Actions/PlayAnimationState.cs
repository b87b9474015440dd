using System.Collections;
using SoltaVex.Hatched.Features.Sequences.Attributes;
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Actions
{
    /// <summary>
    /// Names an animator state on a referenced object, with its length used for timed waits.
    /// </summary>
    [System.Serializable]
    public class SequenceAnimation
    {
        [SerializeField]
        private SequenceObjectReference _root;

        [SerializeField]
        private string _animationState;

        [SerializeField]
        private float _animationLength;

        [SerializeField]
        private bool _isLooping;

        /// <summary>
        /// Not serialized; it is filled on first use from the resolved root.
        /// </summary>
        private Animator _animatorCache;

        public SequenceAnimation() { }

        public SequenceAnimation(SequenceObjectReference root, string animation)
        {
            _root = root;
            _animationState = animation;
        }

        public SequenceObjectReference root { get { return _root; } }
        public string animationState { get { return _animationState; } }

        /// <summary>
        /// The total duration of the animation.
        /// </summary>
        public float animationLength { get { return _animationLength; } }

        /// <summary>
        /// If true, the animation is intended to loop.
        /// </summary>
        public bool isLooping { get{ return _isLooping; } }

        /// <summary>
        /// Looks up and caches the Animator component from the root gameObject.
        /// </summary>
        private Animator GetAnimator(ISequenceDelegate del)
        {
            // The cache is never cleared, so a different delegate later still gets the first
            // Animator.
            if (_animatorCache == null)
            {
                _animatorCache = _root.Resolve(del).GetComponent<Animator>();
            }
            return _animatorCache;
        }

        /// <summary>
        /// Plays the animation state.
        /// </summary>
        public void Play(ISequenceDelegate del)
        {
            GetAnimator(del).Play(_animationState);
        }

        /// <summary>
        /// Snaps to the ending of the animation.
        /// </summary>
        public void Skip(ISequenceDelegate del)
        {
            // Layer -1 with normalized time 1 jumps to the end of the state.
            GetAnimator(del).Play(_animationState, -1, 1f);
        }

        /// <summary>
        /// Wait for this amount of time after kicking off the animation state.
        /// </summary>
        public IEnumerator WaitForAnimation(ISequenceDelegate del, int waitLoops, bool canTapToSkip)
        {
            Play(del);
            // e.g. 2 loops of a 1.5 s clip wait 3 s; zero loops or zero length end on the first
            // frame.
            var fullDuration = waitLoops * _animationLength;
            var progress = 0f;
            while (true)
            {
                progress += Time.deltaTime;
                // A tap can skip the wait, but the animation keeps playing.
                if (progress >= fullDuration || (canTapToSkip && Input.GetMouseButtonDown(0)))
                {
                    break;
                }
                // Waits one frame so deltaTime counts real frame time.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Play an animation.
    /// Waits until the animation is expected to finish.
    /// </summary>
    [SequenceListedAction]
    public class PlayAnimationState : SequenceAction
    {

        /// <summary>
        /// How many animation lengths to wait, not whether the clip loops.
        /// </summary>
        [SerializeField]
        protected int _waitLoops;

        [SerializeField, ContextAnimation]
        private SequenceAnimation _animation;

        [SerializeField]
        private bool _tapToSkip;

        public int waitLoops { get { return _waitLoops; } }

        public override IEnumerator Perform(ISequenceDelegate plotPoint)
        {
            // Returned directly, so the animation starts only when the caller first advances the
            // iterator.
            return _animation.WaitForAnimation(plotPoint, _waitLoops, _tapToSkip);
        }

        /// <summary>
        /// Left empty so previewing does not start the animation.
        /// </summary>
        public override void PreviewPerform(ISequenceDelegate plotPoint)
        {
        }

    }
}
