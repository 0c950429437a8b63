/*
 * Base for components that run one DOTween tween on their target when enabled: OnEnable has the
 * subclass build it in DOTweens, SetUp gives it the ease and the start and complete callbacks, and
 * it plays. While it runs, the target's graphics and canvas groups that took raycasts are switched
 * off; they come back on when it completes or when the component is disabled, which also kills the
 * tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Standard_Assets.Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum AddType
{
    Append,
    AppendCallback,
    AppendInterval,
    Insert,
    Join
}

[Serializable]
public struct Callbacks
{
    public UnityEvent onComplete;
}

public interface ISequencable
{
    AddType addType { get; }
    Tween tween { get; }
    float time { get; }

    void DOTweens();

    void SetUp();
}

public abstract class TweenBehaviour : MonoBehaviour, ISequencable
{
    public Component target;

    public Tween tween { get; set; }

    public float time => _time;

    public AddType _addType;

    [Range(0, 10)] public float _time;

    public Ease _ease;

    public bool _overrideOrigin;

    public Callbacks callbacks;

    List<Graphic> raycastedGraphics = new List<Graphic>();

    private Graphic[] graphics;

    List<CanvasGroup> raycastedCanvasGroup = new List<CanvasGroup>();

    private CanvasGroup[] canvasGroup;

    public AddType addType => _addType;

    private void Awake()
    {
        // The target's Graphic and CanvasGroup components are read only here, so a target set
        // after Awake isn't seen; with no target both stay null.
        if (!target) return;
        graphics = target.GetComponents<Graphic>();
        canvasGroup = target.GetComponents<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Returns when the Sequenser found, searching this object first, is on this object; one
        // only on a child doesn't stop it.
        if (GetComponentInChildren<Sequenser>(true) != null &&
            GetComponentInChildren<Sequenser>(true).gameObject == gameObject)
            return;

        DOTweens();

        // The base DOTweens makes nothing, so a subclass that doesn't override it plays nothing.
        if (tween == null) return;

        SetUp();

        tween.Play();
    }

    protected virtual void OnDisable()
    {
        tween?.Kill();
        receiveRaycast = true;
    }

    public virtual void DOTweens()
    {
    }

    public virtual void SetUp()
    {
        tween.SetEase(_ease)
            .OnStart(() => receiveRaycast = false)
            .OnComplete(() =>
            {
                receiveRaycast = true;
                callbacks.onComplete?.Invoke();
            });
    }

    protected bool TryGetComponent<T>(Action<T> callback = null) where T : Component
    {
        // Looks in order at target itself, then at target's object, then, with no target, at this
        // object; callback runs only when a component is found.
        var comp = target as T;
        if (target)
        {
            if (comp == null)
            {
                comp = target.gameObject.GetComponent<T>();
            }

            if (comp == null) return false;
            callback?.Invoke(comp);
            return true;
        }

        // Если таргет нулл пытаемся найти компонент на этом объекте
        comp = GetComponent<T>();
        if (comp == null) return false;
        callback?.Invoke(comp);
        return true;
    }

    bool receiveRaycast
    {
        set
        {
            if (value == false)
            {
                // Lists only what it switched off, so switching back on leaves alone any graphic
                // or group that was already off.
                raycastedGraphics.Clear();
                (graphics ?? Enumerable.Empty<Graphic>()).Where(g => g.raycastTarget).ForEach(g =>
                {
                    g.raycastTarget = false;
                    raycastedGraphics.Add(g);
                });

                raycastedCanvasGroup.Clear();
                (canvasGroup ?? Enumerable.Empty<CanvasGroup>()).Where(g => g.blocksRaycasts).ForEach(cg =>
                {
                    cg.blocksRaycasts = false;
                    raycastedCanvasGroup.Add(cg);
                });
                return;
            }

            // Если value True
            raycastedGraphics.ForEach(g => g.raycastTarget = true);
            raycastedCanvasGroup.ForEach(g => g.blocksRaycasts = true);
        }
    }
}
