// Stand-in for DOTween (DG.Tweening): a small tween engine run by the UnityEngine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    // Unset (the default of a field) means the default ease, OutQuad.
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad }

    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        internal float dur, time;
        internal int loops = 1, loop;
        internal bool playing = true, fresh = true, started, done, killed;
        internal Ease ease;
        internal object id;
        internal Sequence parent;
        internal Action onComplete, onPlay, onStart, onKill;

        internal virtual bool Lost => false;
        internal float Full => dur * Math.Max(loops, 1);

        // Applies the fraction k (0..1) of one loop; Restart begins a new loop; Rewind goes back to
        // the start for the next loop of the tween's sequence.
        internal abstract void Apply(float k);
        internal virtual void Restart() { }
        internal virtual void Rewind() { loop = 0; done = false; }

        // Moves to time t, counted from the start over all loops.
        internal void Goto(float t)
        {
            if (!started) { started = true; onStart?.Invoke(); }
            if (fresh) { fresh = false; onPlay?.Invoke(); }
            if (killed) return;
            bool end = (loops >= 0 || dur <= 0) && t >= Full;
            int l = end ? Math.Max(loops, 1) - 1 : dur > 0 ? (int)(t / dur) : 0;
            while (loop < l && !killed) { Apply(1); loop++; Restart(); }
            if (killed) return;
            Apply(end ? 1 : dur > 0 ? t / dur - l : 0);
            if (end) { done = true; onComplete?.Invoke(); }
        }

        internal virtual void Die()
        {
            if (killed) return;
            killed = true;
            DOTween.live.Remove(this);
            onKill?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        internal UnityEngine.Object target;
        internal Func<Action<float>> begin;
        Action<float> set;

        internal override bool Lost => target == null;

        internal override void Apply(float k)
        {
            if (Lost) return;
            set ??= begin(); // start values are taken on the first step
            set(ease switch
            {
                Ease.Linear => k,
                Ease.InQuad => k * k,
                Ease.InOutQuad => k < .5f ? 2 * k * k : 1 - 2 * (1 - k) * (1 - k),
                _ => k * (2 - k)
            });
        }

        internal override void Rewind()
        {
            base.Rewind();
            if (set != null) Apply(0);
        }
    }

    public class Sequence : Tween
    {
        readonly List<(Tween t, float at)> items = new List<(Tween, float)>();
        float last;

        public Sequence Append(Tween t) => Add(t, dur);

        public Sequence Join(Tween t) => Add(t, last);

        public Sequence AppendInterval(float d)
        {
            last = dur;
            dur += d;
            return this;
        }

        Sequence Add(Tween t, float start)
        {
            if (t == null || t.killed || t.parent != null || t == this) return this;
            DOTween.live.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            items.Add((t, start));
            last = start;
            dur = Math.Max(dur, start + t.Full);
            return this;
        }

        internal override void Apply(float k)
        {
            float now = k * dur;
            foreach (var (t, at) in items)
                if (!killed && !t.done && now >= at) t.Goto(now - at);
        }

        internal override void Restart()
        {
            for (int i = items.Count - 1; i >= 0; i--) items[i].t.Rewind();
        }

        internal override void Rewind()
        {
            base.Rewind();
            Restart();
        }

        internal override void Die()
        {
            base.Die();
            foreach (var (t, _) in items) t.Die();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> live = new List<Tween>();
        static Updater updater;

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>
        /// Matches only the id given by SetId, where DOTween's Kill also kills the tweens whose
        /// target is the given object.
        /// </summary>
        public static void Kill(object id)
        {
            foreach (var t in live.ToArray())
                if (id != null && Equals(t.id, id)) t.Die();
        }

        internal static T Add<T>(T t) where T : Tween
        {
            live.Add(t);
            Wake();
            return t;
        }

        // Makes the hidden updater, again if it was destroyed.
        internal static void Wake()
        {
            // Nothing here keeps the updater across scene loads, unlike DOTween, which marks its
            // own object DontDestroyOnLoad; once the updater is destroyed, tweens in the list stop
            // advancing until the next Add, or Play of a paused tween, makes it again.
            if (updater == null) updater = new GameObject("DOTween").AddComponent<Updater>();
        }

        internal static void Step(float dt)
        {
            foreach (var t in live.ToArray())
            {
                if (t.killed || !t.playing) continue;
                if (t.Lost) { t.Die(); continue; }
                t.time += dt;
                t.Goto(t.time);
                if (t.done) t.Die();
            }
        }

        internal class Updater : MonoBehaviour
        {
            void Update() => Step(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        // Tweens inside a sequence are run by it alone.
        static bool Own(Tween t) => t != null && t.parent == null && !t.killed;

        public static T Play<T>(this T t) where T : Tween
        {
            if (Own(t) && !t.playing)
            {
                t.playing = t.fresh = true;
                DOTween.Wake();
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Own(t)) t.playing = false;
            return t;
        }

        public static T Kill<T>(this T t) where T : Tween
        {
            if (Own(t)) t.Die();
            return t;
        }

        // Jumps to the end values, runs OnComplete, then kills the tween.
        public static T Complete<T>(this T t) where T : Tween
        {
            if (!Own(t)) return t;
            if (t.loops < 0) t.loops = t.loop + 1;
            if (!t.Lost) t.Goto(t.Full);
            t.Die();
            return t;
        }

        public static T OnComplete<T>(this T t, Action a) where T : Tween { t.onComplete = a; return t; }
        public static T OnPlay<T>(this T t, Action a) where T : Tween { t.onPlay = a; return t; }
        public static T OnStart<T>(this T t, Action a) where T : Tween { t.onStart = a; return t; }
        public static T OnKill<T>(this T t, Action a) where T : Tween { t.onKill = a; return t; }
        public static T SetEase<T>(this T t, Ease e) where T : Tween { t.ease = e; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }

        // -1 loops for ever; each loop restarts from the start values.
        public static T SetLoops<T>(this T t, int n) where T : Tween { t.loops = n == 0 ? 1 : n; return t; }
    }
}
