/*
 * Returns a value projected from the first attribute of type TAttribute found on a type, inherited
 * ones included, or default(TValue) when none is present.
 */
using System;
using System.Linq;

public static class AttributeExtensions
{
    public static TValue GetAttributeValue<TAttribute, TValue>( this Type type, Func<TAttribute, TValue> valueSelector )
        where TAttribute : Attribute
    {
        var att = type.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;
        if (att != null) 
        {
            return valueSelector(att);
        }
        return default(TValue);
    }
}
