/*
 * Parses an input field as an int; unparsable text, or a negative when negatives are prevented,
 * resets the field to "0" and returns 0.
 */
using UnityEngine.UI;

public static class InputFieldExtensions 
{
    public static int GetInt( this InputField input, bool preventNegatives = false )
    {
        int value = 0;
        if( !int.TryParse( input.text, out value ) || ( preventNegatives && value < 0 ) )
        {
            value = 0;
            input.text = "0";
        }
        return value;
    }
}
