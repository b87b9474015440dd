/*
 * Converts between compression types and the short header strings used in save format text, in
 * both directions. None maps to the empty string and GZip to "GZ"; any other input throws
 * CompressionTypeException.
 */
using System;

//
// Enum
//

public enum CompressionType { None, GZip }

//
// Extensions
//

public class CompressionTypeException : Exception
{
  public CompressionTypeException(string error) : base(error) {}
}

public static class CompressionTypeExtensions
{
	public static CompressionType ToCompressionType(this string header)
  {
    switch(header)
    {
		case "": 
      return CompressionType.None;
			
    case "GZ": 
      return CompressionType.GZip;
    }

    // An unknown header such as "XZ" throws here rather than falling back to None.
    throw new CompressionTypeException("Header String '" + header + "' does not have a corresponding ToCompressionType() entry.");
  }

  public static string ToHeaderString(this CompressionType type)
  {
    switch(type)
    {
		case CompressionType.None: 
      return "";
			
    case CompressionType.GZip: 
      return "GZ";
    }

    throw new CompressionTypeException("CompressionType." + type + " does not have a corresponding ToHeaderString() entry.");
  }
}
