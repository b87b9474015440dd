/*
 * Scrolls the world root vertically by touch. LateUpdate decays the fling velocity each frame and
 * routes each touch phase to DragBegin, DragUpdate or DragEnd. Only the finger stored in
 * _dragTouchID (−2 when none) moves the root, and after release DragFalloffRoutine plays out the
 * velocity it built. CapScroll runs after each drag move to keep the first page's bottom edge and
 * the last page's top edge out of view. Setting locked makes every drag handler return early.
 */
using System;
using System.Collections;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.EventSystems;

using Debug = UnityEngine.Debug;

using SoltaVex.Services.Mentor;

public class WorldPageScroller : MonoBehaviour {
	[SerializeField] private Transform _worldRoot = null;
	[SerializeField] private float _snapUnitsPerSecond = 0f;
	[SerializeField] private AnimationCurve _snapCurve = null;

	[SerializeField] private float _dragVelocityFrames = 5f;			// # of frames we average the velocity for.
	[SerializeField] private float _dragVelocityStrength = 2f;			// Multiplier for velocity (higher = more "force")
	[SerializeField] private float _dragVelocityFalloff = .9f;			// At what rate does the velocity slow after being let go? Smaller = faster falloff

	// Velocity is direction based: (0f, 1f) will move up one unit at the rate of the strength + falloff.

	private float _dragVelocity;
	/// <summary>
	/// The root offset that brings the chosen page to the origin; set by UpdateCurrentPage and
	/// MoveToPage.
	/// </summary>
	private Vector3 _currentPageRoot;

	private WorldPage[] _pagesCache;
	private WorldPage[] _pages {
		// Found once from the root's children and then cached, so pages added later are not seen.
		get { return _pagesCache ?? (_pagesCache = _worldRoot.GetComponentsInChildren<WorldPage>()); }
	}

	#region Drag info

	private Vector3 _dragStart;
	private Vector3 _dragLast;

	private Coroutine _dragFalloffCoroutine;

	#endregion

	public void Initialize() {
		UpdateCurrentPage();
	}

	public void CancelDrag() {
		// −2 frees the next Began touch to start a drag, and resetting _dragLast makes
		// dragMagnitude read zero.
		_dragTouchID = -2;
		_dragLast = _dragStart;
		if (_dragFalloffCoroutine != null) StopCoroutine(_dragFalloffCoroutine);
	}

	public void CenterOnObject(GameObject target, bool allowScrollingPastLimits) {
		// With the root at y 0, a target at world y 12 moves the root to y −12, bringing the
		// target to y 0.
		_worldRoot.position = new Vector3(_worldRoot.position.x, -target.transform.position.y, _worldRoot.position.z);

		if (!allowScrollingPastLimits)
			CapScroll();
	}

	/// <summary>
	/// Finger id of the touch driving the drag; −2 means none.
	/// </summary>
	int _dragTouchID = -2;
	void DragBegin(int touchID, Vector2 touchPos) {
		if (locked) return;

		if (DialogManager.HasModalDialog<LevelInfoDialog>()) return;

		// Race condition: EventSystem.current.IsPointerOverGameObject() always returns true during this deltaTime, so we do our own raytrace instead.
		var results = EventSystem.current.GetObjectsUnderneath(touchID, touchPos);
		// A drag starts only if every hit under the touch carries a LevelNodeBase; any other hit
		// blocks it.
		for (var i = 0; i < results.Count; ++i) {
			if (results[i].gameObject.GetComponent<LevelNodeBase>() == null) return;
		}

		// Already have a touch.
		if (_dragTouchID != -2)
			return;

		if (_dragFalloffCoroutine != null)
			StopCoroutine(_dragFalloffCoroutine);

		_dragStart = Camera.main.ScreenToWorldPoint(touchPos);
		_dragLast = _dragStart;
		_dragTouchID = touchID;

		_dragVelocity = 0f;
	}

	void DragUpdate(int touchID, Vector2 touchPos) {
		if (locked) return;
		if (touchID != _dragTouchID) return;
		
		var currentPos = Camera.main.ScreenToWorldPoint(touchPos);

		var dragAmount = currentPos - _dragStart;
		dragAmount.x = 0f;

		var dragMagnitude = currentPos.y - _dragLast.y;

		_dragLast = currentPos;

		// Keeps a running average over about _dragVelocityFrames frames: with 5 frames, v 0.6 and
		// a frame delta of 0, v becomes (0.6×5+0)/6 = 0.5.
		_dragVelocity *= _dragVelocityFrames;
		_dragVelocity += dragMagnitude;
		if (_dragVelocity == 0f)
			_dragVelocity *= _dragVelocityFrames / 2f;
		_dragVelocity /= _dragVelocityFrames + 1f;

		// Halves the velocity when it points against the overall drag since DragBegin.
		if (dragAmount.y * _dragVelocity < 0f) _dragVelocity *= .5f;

		_worldRoot.transform.Translate(0f, dragMagnitude, 0f);

		CapScroll();
	}

	void DragEnd(int touchID, Vector2 touchPos) {
		if (locked) return;
		if (touchID != _dragTouchID) return;

		UpdateCurrentPage();

		if (_dragFalloffCoroutine != null)
			StopCoroutine(_dragFalloffCoroutine);
		
		_dragFalloffCoroutine = StartCoroutine(DragFalloffRoutine());

		if (_dragTouchID == touchID)
			_dragTouchID = -2;

		_dragLast = _dragStart;
	}

	IEnumerator DragFalloffRoutine() {
		// Each frame moves by velocity×strength×deltaTime and multiplies the velocity by the
		// falloff; LateUpdate applies the falloff too. The routine stops once the velocity falls
		// to 0.01 or below.
		while (Mathf.Abs(_dragVelocity) > 0.01f) {
			_worldRoot.transform.Translate(0f, _dragVelocity * _dragVelocityStrength * Time.deltaTime, 0f);
			_dragVelocity *= _dragVelocityFalloff;

			CapScroll();

			yield return null;
		}
	}

	void CapScroll() {
		// With no pages there is nothing to clamp against, so it reports an error event and locks
		// scrolling.
		if (_pages.Length == 0) {
			MentorManager.instance.SendEvent(new ErrorEvent(new IndexOutOfRangeException(), "IndexOutOfRangeException", "World Page count is 0 for world: " + FindObjectOfType<WorldController>().worldName));
			locked = true;
			return;
		}

		// A viewport y above 0 means page 0's bottom edge is visible, so the root shifts down by
		// the gap until that edge meets the screen bottom; the top check mirrors this for the last
		// page.
		var bottom = Camera.main.WorldToViewportPoint(new Vector3(0f, _pages[0].bottomEdge, 0f)).y;
		if (bottom > 0f) {
			var difference = Camera.main.ViewportToWorldPoint(new Vector3(0f, 0f, 0f)).y - _pages[0].bottomEdge;
			_worldRoot.position += new Vector3(0f, difference, 0f);
		}

		var top = Camera.main.WorldToViewportPoint(new Vector3(0f, _pages[_pages.Length - 1].topEdge, 0f)).y;
		if (top < 1f) {
			var difference = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, 0f)).y - _pages[_pages.Length - 1].topEdge;
			_worldRoot.position += new Vector3(0f, difference, 0f);
		}
	}

	void LateUpdate() {
		_dragVelocity *= _dragVelocityFalloff;

		foreach (var touch in Input.touches) {
			if (touch.phase == TouchPhase.Began)
				DragBegin(touch.fingerId, touch.position);
			else if (touch.phase == TouchPhase.Moved)
				DragUpdate(touch.fingerId, touch.position);
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				DragEnd(touch.fingerId, touch.position);
		}
	}

	public Vector3 GetPageWorldPos(int pageIndex) {
		// The negated page position in root-local space, which is the same root offset MoveToPage
		// assigns.
		return -_worldRoot.InverseTransformPoint(_pages[pageIndex].transform.position);
	}

	public int GetPageNumberForObject(GameObject target) {
		var minDistSqr = Mathf.Infinity;
		var closestIdx = 0;

		// Picks the page whose local origin is nearest the target, and returns 0 when there are no
		// pages.
		for (var i = 0; i < _pages.Length; ++i) {
			var page = _pages[i];
			var distSqr = page.transform.InverseTransformPoint(target.transform.position).sqrMagnitude;
			if (distSqr < minDistSqr) {
				minDistSqr = distSqr;
				closestIdx = i;
			}
		}

		return closestIdx;
	}

	public void MoveToPage(int pageNumber, bool animate = false, Action onComplete = null) {
		_currentPageRoot = -_worldRoot.InverseTransformPoint(_pages[pageNumber].transform.position);
		_worldRoot.position = _currentPageRoot;

		if (onComplete != null)
			onComplete();
	}

	/// <summary>Determines the page with its center closest to the center of the screen.</summary>
	/// $NOTE: This always assumes the world is scrolling vertically, of course.
	void UpdateCurrentPage() {
		var minDistSqr = Mathf.Infinity;
		WorldPage closest = null;

		foreach (var page in _pages) {
			// The screen centre is shifted by −velocity×strength: with v 1 and strength 2, pages
			// are measured against a point 2 units below the centre.
			var distSqr = (page.transform.position - (screenCenterInWorld + new Vector3(0f, -_dragVelocity * _dragVelocityStrength, 0f))).sqrMagnitude;

			if (distSqr < minDistSqr) {
				minDistSqr = distSqr;
				closest = page;
			}
		}

		if (closest == null) {
			MentorManager.instance.SendEvent(new ErrorEvent(new NullReferenceException(), "NullReferenceException", "No current page for world: " + FindObjectOfType<WorldController>().worldName));
			locked = true;
			return;
		}

		_currentPageRoot = -_worldRoot.InverseTransformPoint(closest.transform.position);
	}

	/// <summary>
	/// Drag distance as a fraction of screen height, measured between the drag start and the last
	/// point.
	/// </summary>
	public float dragMagnitude { get { return Camera.main.WorldToViewportPoint(_dragLast).y - Camera.main.WorldToViewportPoint(_dragStart).y; } }

	Vector3 screenCenterInWorld {
		get { return Camera.main.ViewportToWorldPoint(new Vector2(.5f, .5f)); }
	}

	public bool locked { get; set; }
}
