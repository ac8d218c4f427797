/*
 * Attaches a HermitSpline to a Unity GameObject as a public serialized field.
 */
using GameCore.Math.Interpolations;
using UnityEngine;

public class HermitSplineComponent : MonoBehaviour
{
    public HermitSpline hermitSpline;
}
