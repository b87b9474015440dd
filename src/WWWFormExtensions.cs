/*
 * Re-encodes a form body with every percent-escape's hex digits uppercased, so "%2f" becomes
 * "%2F"; the rest of the text is unchanged.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class WWWFormExtensions 
{
    public static byte[] GetDataWithUppercaseHexCodes(this WWWForm self)
    {
        string str = Encoding.UTF8.GetString( self.data );
        Regex pattern = new Regex( "%[a-fA-F0-9]{2}" );
        return Encoding.UTF8.GetBytes( pattern.Replace( str, ( match => match.Value.ToUpper() ) ) );
    } 
}
