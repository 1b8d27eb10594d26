/*
 * Absolute value for floats, negating only negative input; zero and NaN are returned unchanged.
 */
using UnityEngine;

public class FMath {

    public static float Abs(float n)
    {
        if(n<0)return -n;
        return n;
    }

}
