/*
 * Splits a 0–1 step into lenght equal pieces: Cast01Index picks the piece, and ProportionalCast
 * gives the position inside it.
 */
using UnityEngine;

namespace GameCore.Math.Interpolations
{
    public static class SplineUtility
    {
        
        public static float ProportionalCast(float step, int lenght = 1)
        {
            var factor = 1f/lenght;
            var i = Cast01Index(step, lenght);
            var back = i*factor;

            // Step 0.6 with lenght 4 gives index 2, back 0.5 and result 0.4; step 0.25 gives index
            // 0 and result 1.
            return (step - back)*lenght;
        }
        
        public static int Cast01Index(float step, int lenght)
        {
            return (int) Mathf.Ceil(Mathf.Clamp(step * lenght - 1, 0f,Mathf.Max(lenght - 1,0)));
        }
    }
}
