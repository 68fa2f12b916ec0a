/*
 * Appends one array after another by resizing a copy of the first and copying the second in behind
 * it; null arguments throw.
 */
using System;

public static class ParticleSourceExtend {
    public static T[] Concat<T>(this T[] x, T[] y) {
        if (x == null) throw new ArgumentNullException ("x"); 
        if (y == null) throw new ArgumentNullException ("y"); 
        int oldLen = x.Length; 
        Array.Resize<T>(ref x, x.Length + y.Length); 
        Array.Copy (y, 0, x, oldLen, y.Length); return x; 
    } 
}
