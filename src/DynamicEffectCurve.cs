/*
 * Moves a set of child objects along a bent path from a start point to an end point, each after
 * its own delay, with optional scaling and facing along the path. The public Play overloads store
 * the endpoints and scales in fields, then start one coroutine per element. Each frame, a
 * coroutine samples Evaluate, which picks a CurveSettings entry from the direction of the
 * start-to-end line. Shared counters in Play report when all elements have arrived and when all
 * their particles are gone. After that, the object can be destroyed or deactivated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Core;

public class DynamicEffectCurve : MonoBehaviour
{
	/// <summary>
	/// Each entry is hidden in Start and shown only when its coroutine's delay has passed.
	/// </summary>
	[SerializeField]
	private List<AnimatedElement> _elements;

	public Vector3 start
	{
		get { return _start; }

		set { _start = value; }
	}

	public Vector3 end
	{
		get { return _end; }

		set { _end = value; }
	}

    public Vector3 startScale
    {
        get { return _startScale; }

        set { _startScale = value; }
    }

    public Vector3 endScale
    {
        get { return _endScale; }

        set { _endScale = value; }
    }

    [SerializeField]
	private Vector3 _start;

	[SerializeField]
	private Vector3 _end;

    [SerializeField]
    private Vector3 _startScale = Vector3.one;

    [SerializeField]
    private Vector3 _endScale = Vector3.one;

    /// <summary>
    /// Checked from last to first by _currentCurveSettings, so entries are meant to be in ascending
    /// minRangeAngle order.
    /// </summary>
    [SerializeField]
	private List<CurveSettings> _curveSettings;

    public CollectAction onAllCollected
    {
        get { return _onAllCollected; }

        set { _onAllCollected = value; }
    }

    /// <summary>
    /// Applied once every element's particles have been collected.
    /// </summary>
    [SerializeField]
    private CollectAction _onAllCollected = CollectAction.DestroySelf;

    [System.Serializable]
    private class AnimatedElement
    {
        public float delay;
        public GameObject element;
        public bool scale = true;
        public bool rotate = true;
    }

	[System.Serializable]
	private class CurveSettings
	{
		public float minRangeAngle;

		/// <summary>
		/// The value of this curve at t is the sideways offset, in units of _scaledWidth, from the
		/// straight start-to-end line.
		/// </summary>
		[FlippableAnimationCurveAttribute]
		public AnimationCurve curve;

		public AnimationCurve timingCurve;

		public float width = 0.5f;

		public bool scaleWidth = true;

		public float duration = 1f;

		public bool scaleDuration = true;
	}

	/// <summary>
	/// With scaleWidth set, width is a fraction of the start-to-end distance: width 0.5 over a
	/// distance of 4 gives a bend of 2 units.
	/// </summary>
	private float _scaledWidth
	{
		get { return _currentCurveSettings.scaleWidth ? _currentCurveSettings.width * (_end - _start).magnitude : _currentCurveSettings.width; }
	}

	private float _scaledDuration
	{
		get { return _currentCurveSettings.scaleDuration ? _currentCurveSettings.duration * (_end - _start).magnitude : _currentCurveSettings.duration; }
	}

	/// <summary>
	/// Returns null when no entry's minRangeAngle is below the line's angle, including when the
	/// list is empty.
	/// </summary>
	private CurveSettings _currentCurveSettings
	{
		get
		{
			Vector3 refernce = Vector3.right;
			Vector3 line = _end - _start;

			// Vector3.Angle is unsigned (0 to 180), so a clockwise line in the XY plane, with
			// negative cross z, is mapped onto 180 to 360. For example, a line pointing straight
			// down gives 90, then 270.
			float localAngle = Vector3.Angle(refernce, line);

			if (Vector3.Cross(refernce, line).z < 0)
			{
				localAngle = 360f - localAngle;
			}

			while (localAngle < 0)
			{
				localAngle += 360f;
			}
			while (localAngle >= 360f)
			{
				localAngle -= 360f;
			}

			// The comparison is strict: with entries at 0 and 180, an angle of 270 picks the 180
			// entry, but an angle of exactly 0 matches neither.
			for(int i = _curveSettings.Count - 1; i >= 0; i--)
			{
				if (_curveSettings[i].minRangeAngle < localAngle)
				{
					return _curveSettings[i];
				}
			}

			return null;
		}
	}

    /// <summary>
    /// Adds the largest element delay to the unscaled duration field, whatever scaleDuration says.
    /// </summary>
    public float effectDuration
    {
        get
        {
            float delay = 0f;
            foreach (var item in _elements)
            {
                delay = Mathf.Max(item.delay, delay);
            }

            return delay + _currentCurveSettings.duration;
        }
    }

	/// <summary>
	/// Elements stay hidden until their coroutine activates them.
	/// </summary>
	void Start()
	{
		foreach (AnimatedElement ae in _elements)
		{
			ae.element.SetActive(false);
		}
	}

	public void PlaySprite(RectTransform start, RectTransform end, System.Action onComplete = null)
	{
		PlaySprite(false, start, end, onComplete);
	}

	public void PlaySpriteFlipped(RectTransform start, RectTransform end, System.Action onComplete = null)
	{
		PlaySprite(true, start, end, onComplete);
	}

	/// <summary>
	/// Requires Camera.main, an Image with a sprite on end, and a SpriteRenderer among this
	/// object's children, inactive ones included.
	/// </summary>
	private void PlaySprite(bool flipped, RectTransform start, RectTransform end, System.Action onComplete)
	{
		Rect uiRect = end.GetScreenRect(Camera.main);
		Texture2D spriteTexture = end.GetComponent<UnityEngine.UI.Image>().sprite.texture;

		// The on-screen width is rebuilt from the texture's aspect ratio: a 200x100 texture in a
		// rect 100 high gives a width of 200.
		uiRect.width = (float)spriteTexture.width / (float)spriteTexture.height * uiRect.height;

		SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>(true);
		Bounds spriteBounds = sr.bounds;

		Vector3 screenPointMin = Camera.main.WorldToScreenPoint(spriteBounds.min);
		Vector3 screenPointMax = Camera.main.WorldToScreenPoint(spriteBounds.max);

		float spriteWidth = screenPointMax.x - screenPointMin.x;
		float spriteHeight = screenPointMax.y - screenPointMin.y;

		// The ratio of UI size to sprite size on screen makes the sprite match the target: a
		// 200x100 rect over a 50x50 sprite gives a scale of (4, 2, 1). Start and end scale are
		// equal, so the size stays fixed in flight.
		Vector3 startScale = new Vector3(uiRect.width / spriteWidth, uiRect.height / spriteHeight, 1f);
		Vector3 endScale = new Vector3(uiRect.width / spriteWidth, uiRect.height / spriteHeight, 1f);

		if (flipped)
		{
            PlayFlipped(start.position, end.position, startScale, endScale, onComplete: onComplete);
		}
		else
		{
			Play(start.position, end.position, startScale, endScale, onComplete: onComplete);
		}
	}

	public void Play(Vector3 start, Vector3 end, System.Action onComplete = null,
        System.Action onAllCollected = null)
	{
		_start = start;
		_end = end;
        Play(onComplete, onAllCollected);
	}

    public void Play(Vector3 start, Vector3 end, Vector3 startScale, Vector3 endScale,
        System.Action onComplete = null, System.Action onAllCollected = null)
    {
        _start = start;
        _end = end;
        _startScale = startScale;
        _endScale = endScale;
        Play(onComplete, onAllCollected);
    }

    public void PlayFlipped(Vector3 start, Vector3 end, Vector3 startScale, Vector3 endScale,
        System.Action onComplete = null, System.Action onAllCollected = null)
    {
        _start = start;
        _end = end;
        _startScale = startScale;
        _endScale = endScale;
        Play(true, onComplete, onAllCollected);
    }

    public void Play(System.Action onComplete = null, System.Action onAllCollected = null)
    {
        Play(false, onComplete, onAllCollected);
    }

    /// <summary>
    /// The counters are captured by every element's callbacks, so each callback fires once, when
    /// its count reaches _elements.Count. With no elements, neither callback ever fires.
    /// </summary>
    private void Play(bool flip, System.Action onComplete, System.Action onAllCollected)
    {
        int completed = 0;
        int collected = 0;

        foreach (AnimatedElement ae in _elements)
        {
            StartCoroutine(PlayCoroutine(ae, flip, () =>
            {
                completed++;
                if (completed == _elements.Count && onComplete != null)
                    onComplete();
            }, () =>
            {
                collected++;

                if (collected == _elements.Count)
                {
                    // The self action runs before the caller's onAllCollected callback.
                    if (_onAllCollected == CollectAction.DestroySelf)
                    {
                        Destroy(gameObject);
                    }
                    else if (_onAllCollected == CollectAction.DeactivateSelf)
                    {
                        gameObject.SetActive(false);
                    }

                    if (onAllCollected != null)
                        onAllCollected();
                }
            }));
        }
    }

    /// <summary>
    /// The do-while runs at least one frame even when t reaches 1 at once.
    /// </summary>
    private IEnumerator PlayCoroutine(AnimatedElement element, bool flipped, System.Action onComplete, System.Action onCollected)
    {
        yield return new WaitForSeconds(element.delay);

        element.element.SetActive(true);
        ParticleSystem[] particleSystems = element.element.GetComponentsInChildren<ParticleSystem>();

        if (particleSystems.Length > 0)
            foreach (ParticleSystem ps in particleSystems)
                ps.Play();

        // A point just before the start gives the first frame a direction to face.
        Vector3 lastPosition = Evaluate(-0.01f, flipped);

        float t = 0;
        do
        {
            // t grows by the share of _scaledDuration that one frame covers, and is clamped at 1
            // so the last frame lands exactly on the end.
            t += Time.deltaTime / _scaledDuration;
            t = Mathf.Min(1f, t);

            // The timing curve reshapes progress along the path only. Scale below still uses the
            // raw t.
            float throttledT = _currentCurveSettings.timingCurve.Evaluate(t);

            Vector3 position = Evaluate(throttledT, flipped);
            Vector3 scale = Vector3.Lerp(startScale, endScale, t);

            element.element.transform.position = position;
            if (element.scale)
                element.element.transform.localScale = scale;
            if (element.rotate)
                element.element.transform.rotation = Quaternion.LookRotation(Vector3.forward, position - lastPosition);

            lastPosition = position;

            yield return new WaitForEndOfFrame();
        }
        while (t < 1f);

        // Particles are stopped rather than cut off. The element counts as collected only after
        // every one of its systems reports back.
        if (particleSystems.Length > 0)
        {
            int collectedSystems = 0;

            foreach (ParticleSystem ps in particleSystems)
            {
                ps.Stop();
                ps.CallbackWhenAllParticlesCollected(() =>
                {
                    collectedSystems++;
                    if (collectedSystems == particleSystems.Length)
                        onCollected();

                }, 1f);
            }
        }
        else
        {
            // Without particles, the element is hidden and counted as collected at once, before
            // onComplete.
            element.element.SetActive(false);
            onCollected();
        }

        onComplete();
    }

    public enum CollectAction
    {
        DoNothing,
        DeactivateSelf,
        DestroySelf
    }

    private void OnDrawGizmos()
	{
		if (_currentCurveSettings == null)
			return;

		Gizmos.color = Color.magenta;

		Gizmos.DrawLine(_start, _end);

		Vector3 line = _end - _start;
		Vector3 midpoint = line / 2f + _start;

		// The perpendicular drawn at the midpoint shows the full bend width.
		Gizmos.DrawLine(midpoint, midpoint + Quaternion.Euler(0f, 0f, 90f) * line.normalized * _scaledWidth);

		Gizmos.color = Color.white;

        // Draws 10 dashes, each from t - 0.05 to t, one every 0.1 of t.
        for (float t = 0.05f; t <= 1.01f; t += 0.1f)
        {
            Gizmos.DrawLine(Evaluate(t - 0.05f),
                Evaluate(t));
        }

		if (_curveSettings.Count > 0)
		{
			Gizmos.color = Color.gray;

			foreach(CurveSettings cs in _curveSettings)
			{
				// Each short gray ray shows where an entry's angle range begins.
				Gizmos.DrawLine(_start, _start + Quaternion.Euler(0f, 0f, cs.minRangeAngle) * Vector3.right * 0.3f);
			}

			Gizmos.color = Color.white;
		}
	}

    public Vector3 Evaluate(float t)
	{
		return Evaluate(t, false);
	}

    /// <summary>
    /// Adds the curve's offset, turned 90 degrees about z from the line, to the straight point. For
    /// start (0,0,0), end (4,0,0), a bend width of 2 and curve(0.5) = 1, t = 0.5 gives (2,2,0), or
    /// (2,-2,0) when flipped.
    /// </summary>
    private Vector3 Evaluate(float t, bool flipped)
    {
        Vector3 line = _end - _start;
        Vector3 direction = line.normalized;

        float curveAmount = _currentCurveSettings.curve.Evaluate(t);

        return _start + line * t +
            (_currentCurveSettings.curve != null
            ? Quaternion.Euler(0f, 0f, 90f) * direction * _scaledWidth * curveAmount * (flipped ? -1 : 1)
            : Vector3.zero);
    }
}
