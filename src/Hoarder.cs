/*
 * Grows a hoarder across board spaces by spawning hidden sub-hoarders on selected spaces, each
 * linked to a neighbour space it grows from. AddSubHoarders creates subs up to amountRequired, and
 * AnimateSubs reveals them in waves. In each wave every hidden sub whose neighbour is visible
 * expands toward it while the neighbour extends a connector; when a wave ends the next is tried,
 * until none can expand and the callback runs. UpdateCount sets the acquired amount to the number
 * of visible subs. ProcessBrokenConnections drops subs that were hit or lost their neighbour, and
 * RemoveFromSpace destroys all subs.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class Hoarder : BoardMechanic
{
    public EventHandler<Hoarder, System.EventArgs> onPop;

    [SerializeField]
    private Animator _mainAnim;
    
    [SerializeField]
    private SpriteRenderer _connectR;
    [SerializeField]
    private SpriteRenderer _connectU;
    [SerializeField]
    private SpriteRenderer _connectL;
    [SerializeField]
    private SpriteRenderer _connectD;

    [SerializeField]
    private Animation _connectRAnim;
    [SerializeField]
    private Animation _connectUAnim;
    [SerializeField]
    private Animation _connectLAnim;
    [SerializeField]
    private Animation _connectDAnim;

    public int numSubs { get { return _subHoarders.Count; } }

    private List<Hoarder> _subHoarders = new List<Hoarder>();
    /// <summary>
    /// Kept across waves and invoked once AnimateSubs finds no sub left to expand.
    /// </summary>
    private System.Action _subsAddedCallback;
    private bool _isHidden;
    private BoardSpace _neighbour;

    public void AddSubHoarders(BoardSelection sel, System.Action onComplete)
    {
        bool addedSubs = false;

        foreach (BoardItem item in sel)
        {
            // Hidden subs count toward the cap too; with amountRequired 3 and 2 existing subs,
            // only one more space is accepted.
            if (_subHoarders.Count == amountRequired) break;

            // The hoarder's own space and spaces that already hold a sub are skipped, so repeated
            // selections add no duplicates.
            if (item.pos.Equals(pos)) continue;
            if (HasSubHoarderAt(item.space)) continue;
            
            // The sub grows from the space of the selection item next to it; GetNeighbourAt later
            // uses First, which throws unless that space holds this hoarder or one of its subs.
            AddSubHoarderAt(item.space, sel.GetNeighbourOf(item).space);
            addedSubs = true;
        }

        if (addedSubs)
        {
            _subsAddedCallback = onComplete;
            AnimateSubs();
        }
        else onComplete();
    }

    private void AddSubHoarderAt(BoardSpace space, BoardSpace neighbour)
    {
        GameObject newH = Instantiate(GameplayConfig.instance.GetPrefab(MechanicType.Hoarder));
        newH.transform.SetParent(_board.mechanicContainer, false);

        Hoarder h = newH.GetComponent<Hoarder>();
        h.Initialize(_board, space.pos);
        h.SubInitialize(neighbour);
        space.ConnectToHoarder(true);
        _subHoarders.Add(h);
    }
    
    public void AnimateCompletion()
    {
        StartCoroutine(AnimateCompletionRoutine());
    }

    private IEnumerator AnimateCompletionRoutine()
    {
        yield return StartCoroutine(_mainAnim.PlayToCompletion("Complete"));
        if (onPop != null) onPop(this, null);
    }

    private void AnimateSubs()
    {
        MultiTaskTracker expandTracker = new MultiTaskTracker(MultiTaskMode.ManualRun, false);

        for (int i = 0; i < _subHoarders.Count; i++)
        {
            Hoarder sub = _subHoarders[i];
            // A hidden sub whose neighbour is also still hidden waits for a later wave. For a
            // chain root, A, B, the first wave expands A, the second B, and the third finds
            // nothing and fires the callback.
            if (!sub.isHidden) continue;
            
            Hoarder neighbour = GetNeighbourAt(sub.neighbour);
            if (neighbour.isHidden) continue;
            
            // The direction from neighbour to sub picks both the sub's expand clip and the
            // neighbour's connector.
            Direction dir = neighbour.pos.DirectionToAdjacent(sub.pos);

            expandTracker.Add(sub.AnimateMainSprites(dir));
            expandTracker.Add(neighbour.AnimateConnection(dir));
        }
        
        if (expandTracker.Count > 0)
        {
            expandTracker.onAllCompleted += AnimatedAllSubs;
            expandTracker.Run();
        }
        else
        {
            UpdateCount();
            _subsAddedCallback();
        }
    }

    private void AnimatedAllSubs(MultiTaskTracker sender, System.EventArgs e)
    {
        UpdateCount();
        // Each finished wave triggers the next check, so the waves continue through these events
        // until one is empty.
        AnimateSubs();
    }

    public List<BoardPosition> GetAllHoardedPositions()
    {
        // Includes every sub, hidden or not, plus the hoarder's own position.
        List<BoardPosition> positions = _subHoarders.Select(sh => sh.pos).ToList();
        positions.Add(pos);
        return positions;
    }

    public Hoarder GetSubAt(BoardPosition pos)
    {
        return _subHoarders.FirstOrDefault(h => h.pos.Equals(pos));
    }

    public Hoarder GetNeighbourAt(BoardSpace space)
    {
        if (space.pos.Equals(pos)) return this;
        return _subHoarders.First(sh => sh.pos.Equals(space.pos));
    }

    private bool HasSubHoarderAt(BoardSpace space)
    {
        return _subHoarders.Any(h => h.pos.Equals(space.pos));
    }

    public void ProcessBrokenConnections(List<BoardPosition> breakPositions)
    {
        List<Hoarder> disconnectedSubs = new List<Hoarder>();

        for (int i = 0; i < _subHoarders.Count; i++)
        {
            Hoarder sub = _subHoarders[i];
            // AnimateDisconnect marks a sub hidden at once, so a sub listed after its disconnected
            // neighbour also drops in this pass, while one listed before it stays until a later
            // call.
            if (breakPositions.Any(p => p.Equals(sub.pos)) || (sub._neighbour != null && GetNeighbourAt(sub._neighbour).isHidden))
            {
                sub.AnimateDisconnect(sub._neighbour != null ? GetNeighbourAt(sub._neighbour) : null);
                disconnectedSubs.Add(sub);
            }
        }

        // Removed after the loop so the indexed loop above is not disturbed.
        for (int i = 0; i < disconnectedSubs.Count; i++)
        {
            _subHoarders.Remove(disconnectedSubs[i]);
        }

        UpdateCount();
    }

    public override void RemoveFromSpace()
    {
        base.RemoveFromSpace();

        for (int i = 0; i < _subHoarders.Count; i++)
        {
            Destroy(_subHoarders[i].gameObject);
        }

        _subHoarders.Clear();
    }

    private void UpdateCount()
    {
        // Four subs with one still hidden give an acquired amount of 3.
        _amountAcquired = _subHoarders.Count(sh => !sh.isHidden);
        UpdateAmount();
    }

    public bool isHidden { get { return _isHidden; } }
    public BoardSpace neighbour { get { return _neighbour; } }

    // Set up when spawned
    private void SubInitialize(BoardSpace neighbour)
    {
        // A new sub starts hidden with no count text and counts toward the amount only after
        // AnimateMainSprites clears this flag.
        _isHidden = true;
        _mainAnim.Play("Hidden");
        _amountText.gameObject.SetActive(false);
        _neighbour = neighbour;
    }

    // Scale sprites
    public IEnumerator AnimateMainSprites(Direction dir)
    {
        if (dir == Direction.Right) yield return StartCoroutine(_mainAnim.PlayToCompletion("ExpandR"));
        else if (dir == Direction.Up) yield return StartCoroutine(_mainAnim.PlayToCompletion("ExpandU"));
        else if (dir == Direction.Left) yield return StartCoroutine(_mainAnim.PlayToCompletion("ExpandL"));
        else if (dir == Direction.Down) yield return StartCoroutine(_mainAnim.PlayToCompletion("ExpandD"));

        // Cleared only after the clip ends, so a sub can serve as a neighbour only in the next
        // wave.
        _isHidden = false;
    }

    // Scale connector line
    public IEnumerator AnimateConnection(Direction dir)
    {
        if (dir == Direction.Right)
        {
            _connectR.enabled = true;
            _connectRAnim.enabled = true;
            _connectRAnim.Play("HoarderConnectorExpandR");
        }
        else if (dir == Direction.Up)
        {
            _connectU.enabled = true;
            _connectUAnim.enabled = true;
            _connectUAnim.Play("HoarderConnectorExpandU");
        }
        else if (dir == Direction.Left)
        {
            _connectL.enabled = true;
            _connectLAnim.enabled = true;
            _connectLAnim.Play("HoarderConnectorExpandL");
        }
        else if (dir == Direction.Down)
        {
            _connectD.enabled = true;
            _connectDAnim.enabled = true;
            _connectDAnim.Play("HoarderConnectorExpandD");
        }

        // The connector clip is started but not awaited, so the length of a wave is set by the
        // sub's expand clip.
        yield break;
    }

    // Animate retract After subHoarder was popped
    public void AnimateRetract(Hoarder neighbour)
    {
        // This is the direction from the sub to its neighbour, the reverse of AnimateSubs; a
        // neighbour on the Left means the sub grew rightward, so the R clips retract it.
        Direction dir = pos.DirectionToAdjacent(neighbour.pos);
        
        if (dir == Direction.Left)
        {
            _mainAnim.Play("RetractR");
            neighbour._connectRAnim.Play("HoarderConnectorRetractR");
        }
        else if (dir == Direction.Down)
        {
            _mainAnim.Play("RetractU");
            neighbour._connectUAnim.Play("HoarderConnectorRetractU");
        }
        else if (dir == Direction.Right)
        {
            _mainAnim.Play("RetractL");
            neighbour._connectLAnim.Play("HoarderConnectorRetractL");
        }
        else if (dir == Direction.Up)
        {
            _mainAnim.Play("RetractD");
            neighbour._connectDAnim.Play("HoarderConnectorRetractD");
        }

        _board.GetSpaceAt(pos).ConnectToHoarder(false);
    }

    public void AnimateDisconnect(Hoarder neighbour)
    {
        // Hidden is set before the animation, so counts and neighbour checks treat the sub as gone
        // at once.
        _isHidden = true;
        _board.GetSpaceAt(pos).ConnectToHoarder(false);
        StartCoroutine(AnimateDisconnectRoutine(neighbour));
    }

    public IEnumerator AnimateDisconnectRoutine(Hoarder neighbour)
    {
        if (neighbour != null)
        {
            Direction dir = pos.DirectionToAdjacent(neighbour.pos);
        
            if (dir == Direction.Left)
            {
                neighbour._connectRAnim.Play("HoarderConnectorDisconnect");
            }
            else if (dir == Direction.Down)
            {
                neighbour._connectUAnim.Play("HoarderConnectorDisconnect");
            }
            else if (dir == Direction.Right)
            {
                neighbour._connectLAnim.Play("HoarderConnectorDisconnect");
            }
            else if (dir == Direction.Up)
            {
                neighbour._connectDAnim.Play("HoarderConnectorDisconnect");
            }
        }

        yield return StartCoroutine(_mainAnim.PlayToCompletion("Disconnect"));

        // The object is destroyed only after the clip; ProcessBrokenConnections has by then
        // already taken the sub out of the root's list.
        Destroy(gameObject);
    }
}
