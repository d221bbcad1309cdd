// Stand-in for the tween library (DOTween): its core, the hidden scene object that ticks the tweens, and the eases.
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>Lives on a hidden scene object; its Update moves every running tween on.</summary>
    public class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;

        // The runner comes back after the host empties the scene.
        internal static void Ensure()
        {
            if (instance == null) instance = new GameObject("[DOTween]").AddComponent<TweenRunner>();
        }

        void Update() => DOTween.Tick(Time.deltaTime);
    }

    internal static class EaseManager
    {
        /// <summary>Eased progress for a linear progress k from 0 to 1; Unset eases out.</summary>
        internal static float Evaluate(Ease ease, float k) => ease switch
        {
            Ease.Linear => k,
            Ease.InQuad => k * k,
            Ease.InOutQuad => k < 0.5f ? 2 * k * k : 1 - 2 * (1 - k) * (1 - k),
            _ => 1 - (1 - k) * (1 - k),
        };
    }
}
