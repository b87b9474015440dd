namespace SoltaVex.Frameworks.Rawhide.SyntaxTree
{
    /// <summary>
    /// A node of a parsed Rawhide equation; the parser's value stack carries these.
    /// </summary>
    public abstract class Expression
    {
    }
}
