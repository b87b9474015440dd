/*
 * Declares the parser support types for the expression language. These are a block-reading
 * delegate, the token codes from error and EOF through the operators, and a value struct with one
 * field each for an expression, an expression list, a number and text.
 */
using System.Collections.Generic;
using SoltaVex.Frameworks.Rawhide.SyntaxTree;

namespace SoltaVex.Frameworks.Rawhide.Compiler
{
    public delegate int BlockReader(char[] block, int index, int number);

    internal enum Tokens
    {
        error = 2,
        EOF = 3,
        NUMBER = 4,
        IDENTIFIER = 5,
        DOT = 6,
        DOLLAR = 7,
        AND = 8,
        OR = 9,
        NOT = 10,
        LESS_THAN = 11,
        LESS_THAN_EQUAL = 12,
        GREATER_THAN = 13,
        GREATER_THAN_EQUAL = 14,
        EQUAL = 15,
        NOT_EQUAL = 16,
        PLUS = 17,
        MINUS = 18,
        TIMES = 19,
        DIVIDE = 20,
        POWER = 21,
        LPAREN = 22,
        RPAREN = 23,
        COMMA = 24,
        NEG = 25,
    }

    internal struct ValueType
    {
        public Expression result;
        public List<Expression> expressionList;
        public double number;
        public string text;
    }
}
