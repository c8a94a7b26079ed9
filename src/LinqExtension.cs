/*
 * Adds FindIndex to any sequence, giving the zero-based position of the first item matching a
 * predicate.
 */
using System;
using System.Collections.Generic;

public static class LinqExtension
{
    public static int FindIndex<T> ( this IEnumerable<T> items, Func<T, bool> predicate )
    {
        if ( items == null ) throw new ArgumentNullException("items");
        if ( predicate == null ) throw new ArgumentNullException("predicate");
    
        // E.g. {5, 7, 9} with x > 6 gives 1; no match gives -1.
        int retVal = 0;
        foreach ( var item in items )
        {
            if (predicate(item)) return retVal;
            retVal++;
        }
        return -1;
    }
}
