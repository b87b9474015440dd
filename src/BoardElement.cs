/*
 * Base for objects on a board grid: it keeps the board, a grid position and the occupied space,
 * and places its transform through the board. Initialize must run before any snapping SetPosition,
 * which reads the board.
 */
using UnityEngine;

public abstract class BoardElement : MonoBehaviour {
	[SerializeField]
	protected SpriteRenderer _sprite;

	protected BoardPosition _pos;
	public SpriteRenderer sprite {get {return _sprite;}}
	public BoardPosition pos {get{return _pos;}}

	protected BoardSpace _space;
	public BoardSpace space {get{return _space;}}

	public virtual Vector3 effectSource {get {return this.transform.position;}}

	protected Board _board;
	protected void Initialize (Board board, BoardPosition pos) {
		_board = board;
		SetPosition(pos, true);
	}

	public virtual void AddToSpace(BoardSpace space) {
		_space = space;
	}
	
	public abstract void RemoveFromSpace();

	public void ClearSpaceUnderneath (bool fullClear = false) {
		// Does nothing when the element occupies no space.
		if (_space != null) {
			_space.ClearUnderneath(fullClear);
		}
	}
	
	public bool IsAdjacentTo (BoardElement element) {
		// Adjacent only at distance exactly 1, so the element's own position is not adjacent.
		return _pos.DistanceTo(element.pos) == 1;
	}
	
	public void SetPosition (BoardPosition pos, bool snapTo = true) {
		_pos = pos.Clone();
		// With snapTo false only the grid position changes and the transform stays where it is.
		if (snapTo) {
			this.transform.localPosition = _board.GetPositionAt(_pos);
		}
	}

	public virtual void Show (bool yes) {
		this.gameObject.SetActive(yes);
	}

}
