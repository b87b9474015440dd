/*
 * Declares the operator kinds of the expression syntax tree: arithmetic, boolean and comparison.
 * Each enum is numbered from zero.
 */
namespace SoltaVex.Frameworks.Rawhide.SyntaxTree
{
    public enum ArithmeticOperator
    {
        Add = 0,
        Subtract = 1,
        Multiply = 2,
        Divide = 3,
        Power = 4,
    }

    public enum BooleanOperator
    {
        And = 0,
        Or = 1,
    }

    public enum ComparisonOperator
    {
        LessThan = 0,
        LessThanOrEqual = 1,
        Equal = 2,
        NotEqual = 3,
        GreaterThanOrEqual = 4,
        GreaterThan = 5,
    }
}
