// Stand-in for the tween library (DOTween): the shortcut methods that start a tween on a target.
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenShortcuts
    {
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
            => new Tweener(t, duration, () =>
            {
                float from = t.position.x;
                var options = new FloatOptions { snapping = snapping };
                return k => t.position = new Vector3(options.Apply(Lerp.Float(from, endValue, k)), t.position.y, t.position.z);
            });

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => new Tweener(t, duration, () =>
            {
                float from = t.position.y;
                var options = new FloatOptions { snapping = snapping };
                return k => t.position = new Vector3(t.position.x, options.Apply(Lerp.Float(from, endValue, k)), t.position.z);
            });

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
            => new Tweener(t, duration, () =>
            {
                float from = t.localPosition.x;
                return k => t.localPosition = new Vector3(Lerp.Float(from, endValue, k), t.localPosition.y, t.localPosition.z);
            });

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration)
            => new Tweener(t, duration, () =>
            {
                var from = t.eulerAngles;
                return k => t.eulerAngles = Lerp.Vector(from, endValue, k);
            });

        public static Tweener DOScale(this Transform t, float endValue, float duration)
            => new Tweener(t, duration, () =>
            {
                var from = t.localScale;
                return k => t.localScale = Lerp.Vector(from, Vector3.one * endValue, k);
            });

        public static Tweener DOFillAmount(this Image image, float endValue, float duration)
            => new Tweener(image, duration, () =>
            {
                float from = image.fillAmount;
                return k => image.fillAmount = Lerp.Float(from, endValue, k);
            });

        /// <summary>Fades an Image or a Text to the given alpha.</summary>
        public static Tweener DOFade(this Graphic graphic, float endValue, float duration)
            => new Tweener(graphic, duration, () =>
            {
                var from = graphic.color;
                return k => graphic.color = Lerp.Colour(from, new Color(from.r, from.g, from.b, endValue), k);
            });

        public static Tweener DOColor(this SpriteRenderer renderer, Color endValue, float duration)
            => new Tweener(renderer, duration, () =>
            {
                var from = renderer.color;
                return k => renderer.color = Lerp.Colour(from, endValue, k);
            });

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
            => new Tweener(t, duration, () =>
            {
                var from = t.anchoredPosition;
                return k => t.anchoredPosition = Lerp.Vector(from, endValue, k);
            });
    }
}
