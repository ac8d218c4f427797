/*
 * Maps an input value to an interpolated result, which may be null.
 */
namespace GameCore.Math.Interpolations
{
    internal interface IInterpolate
    {
        double? Interpolate(double p);
    }
}
