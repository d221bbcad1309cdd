// Stand-in for the tween library (DOTween): the value plugins that interpolate, and their options.
using UnityEngine;

namespace DG.Tweening.Plugins
{
    /// <summary>Interpolates each kind of value a tween can drive.</summary>
    public static class Lerp
    {
        public static float Float(float from, float to, float k) => from + (to - from) * k;

        public static Vector3 Vector(Vector3 from, Vector3 to, float k) => from + (to - from) * k;

        public static Color Colour(Color from, Color to, float k)
            => new Color(Float(from.r, to.r, k), Float(from.g, to.g, k), Float(from.b, to.b, k), Float(from.a, to.a, k));
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Options of a float tween: with snapping the value is rounded to whole numbers.</summary>
    public struct FloatOptions
    {
        public bool snapping;

        public float Apply(float value) => snapping ? (float)System.Math.Round(value) : value;
    }
}
