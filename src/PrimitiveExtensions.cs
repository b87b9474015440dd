/// <summary>
/// Left-pads a string, or an int's decimal text, with zeros to a minimum length; 7 with 3 digits
/// gives "007".
/// </summary>
public static class PrimitiveExtensions 
{
    public static string ZeroPad( this string s, int digits )
    {
        if( s.Length >= digits )
            return s;

        while( s.Length < digits )
        {
            s = "0" + s;
        }

        return s;
    }

    public static string ZeroPad( this int s, int digits )
    {
        return ZeroPad( s.ToString(), digits );
    }
}
