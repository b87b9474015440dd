/*
 * Reports whether a type is assignable to an interface passed as a Type; non-interface arguments
 * throw ArgumentException.
 */
using System; 

public static class TypeExtensions 
{
   public static bool Implements<I>(this Type type, I @interface) where I : class
   {
       if(!(@interface is Type) || (@interface as Type).IsInterface == false)
           throw new ArgumentException("Only interfaces can be 'implemented'.");

       return (@interface as Type).IsAssignableFrom(type);
   }
}
