// Stand-in for DOTween (DG.Tweening): the shortcut methods on Unity components.
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOAnchorPosX(this RectTransform t, float x, float d) =>
            F(t, d, x, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(v, t.anchoredPosition.y));

        public static Tweener DOAnchorPosY(this RectTransform t, float y, float d) =>
            F(t, d, y, () => t.anchoredPosition.y, v => t.anchoredPosition = new Vector2(t.anchoredPosition.x, v));

        public static Tweener DOLocalMoveX(this Transform t, float x, float d) =>
            F(t, d, x, () => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z));

        public static Tweener DOLocalMove(this Transform t, Vector3 to, float d) =>
            V(t, d, to, () => t.localPosition, v => t.localPosition = v);

        public static Tweener DOMove(this Transform t, Vector3 to, float d) =>
            V(t, d, to, () => t.position, v => t.position = v);

        public static Tweener DOScale(this Transform t, Vector3 to, float d) =>
            V(t, d, to, () => t.localScale, v => t.localScale = v);

        // LocalAxisAdd adds the value to the euler angles; Fast goes to it.
        public static Tweener DORotate(this Transform t, Vector3 to, float d, RotateMode mode = RotateMode.Fast) =>
            V(t, d, to, () => t.eulerAngles, v => t.eulerAngles = v, mode == RotateMode.LocalAxisAdd);

        public static Tweener DOFade(this CanvasGroup g, float to, float d) =>
            F(g, d, to, () => g.alpha, v => g.alpha = v);

        public static Tweener DOFade(this AudioSource s, float to, float d) =>
            F(s, d, to, () => s.volume, v => s.volume = v);

        public static Tweener DOShakePosition(this Transform t, float d, float strength, int vibrato, float randomness,
            bool snapping, bool fadeOut) =>
            t.DOShakePosition(d, new Vector3(strength, strength), vibrato, randomness, snapping, fadeOut);

        // Shakes the local position about where it was at the start, and ends there.
        // A new random offset is picked vibrato times a second; randomness is not used.
        public static Tweener DOShakePosition(this Transform t, float d, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut)
        {
            return Make(t, d, () =>
            {
                Vector3 start = t.localPosition, off = Vector3.zero;
                int seg = -1;
                return k =>
                {
                    int s = (int)(k * d * vibrato);
                    if (s != seg)
                    {
                        seg = s;
                        off = new Vector3(strength.x * Random.Range(-1f, 1f), strength.y * Random.Range(-1f, 1f),
                            strength.z * Random.Range(-1f, 1f));
                    }
                    var p = k >= 1 ? start : start + off * (fadeOut ? 1 - k : 1);
                    t.localPosition = snapping ? new Vector3(MathF.Round(p.x), MathF.Round(p.y), MathF.Round(p.z)) : p;
                };
            }).SetEase(Ease.Linear);
        }

        static Tweener F(UnityEngine.Object o, float d, float to, Func<float> get, Action<float> set) =>
            Make(o, d, () =>
            {
                float a = get();
                return k => set(a + (to - a) * k);
            });

        static Tweener V(UnityEngine.Object o, float d, Vector3 to, Func<Vector3> get, Action<Vector3> set,
            bool add = false) =>
            Make(o, d, () =>
            {
                Vector3 a = get(), b = add ? a + to : to;
                return k => set(a + (b - a) * k);
            });

        static Tweener Make(UnityEngine.Object o, float d, Func<Action<float>> begin) =>
            DOTween.Add(new Tweener { target = o, dur = Math.Max(d, 0), begin = begin });
    }
}
