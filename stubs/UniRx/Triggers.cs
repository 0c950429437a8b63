// Stand-in for UniRx's triggers, handing on to System.Reactive. A trigger is a behaviour got or added on the
// GameObject; its first OnEnable, sent by AddComponent, comes before anyone has subscribed.
using System;
using System.Reactive.Disposables;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>
    /// Enable and disable share one component, unlike UniRx; these streams never complete, where
    /// UniRx's triggers send OnCompleted on destroy.
    /// </summary>
    public class ObservableEnableTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> enable = new Subject<Unit>(), disable = new Subject<Unit>();
        void OnEnable() => enable.OnNext(Unit.Default);
        void OnDisable() => disable.OnNext(Unit.Default);
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly CompositeDisposable disposables = new CompositeDisposable();
        void OnDestroy() => disposables.Dispose();
    }

    public class ObservablePointerEnterTrigger : MonoBehaviour, IPointerEnterHandler
    {
        internal readonly Subject<PointerEventData> enter = new Subject<PointerEventData>();
        public void OnPointerEnter(PointerEventData eventData) => enter.OnNext(eventData);
    }

    public class ObservablePointerDownTrigger : MonoBehaviour, IPointerDownHandler
    {
        internal readonly Subject<PointerEventData> down = new Subject<PointerEventData>();
        public void OnPointerDown(PointerEventData eventData) => down.OnNext(eventData);
    }

    public static class ObservableTriggerExtensions
    {
        internal static T Get<T>(GameObject g) where T : Component
        {
            var trigger = g.GetComponent<T>();
            return trigger == null ? g.AddComponent<T>() : trigger;
        }

        /// <summary>
        /// Neither overload checks for null; UniRx returns an empty stream for a null or destroyed
        /// GameObject or component.
        /// </summary>
        public static IObservable<Unit> OnEnableAsObservable(this GameObject g) => Get<ObservableEnableTrigger>(g).enable;
        public static IObservable<Unit> OnEnableAsObservable(this Component c) => c.gameObject.OnEnableAsObservable();
        public static IObservable<Unit> OnDisableAsObservable(this GameObject g) => Get<ObservableEnableTrigger>(g).disable;
        public static IObservable<Unit> OnDisableAsObservable(this Component c) => c.gameObject.OnDisableAsObservable();
        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this Component c) => Get<ObservablePointerEnterTrigger>(c.gameObject).enter;
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component c) => Get<ObservablePointerDownTrigger>(c.gameObject).down;
    }
}
