/// <summary>
/// Does no work of its own and completes as soon as it runs.
/// </summary>
public class FinalPhase : BoardPhase
{
    public FinalPhase(Board board) : base(board) { }

    protected override void Run()
    {
        Complete();
    }
}
