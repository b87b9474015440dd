namespace SoltaVex.Hatched.Features.Sequences.Graph
{
    /// <summary>
    /// The sequence context that the Context* attributes offer names from (characters, slots, shots,
    /// animations): what the actions of one SequenceData before the edited action have set up. Only
    /// the sequence graph tool fills and reads it; nothing at play time does.
    /// </summary>
    public class SequenceContext
    {
    }
}
