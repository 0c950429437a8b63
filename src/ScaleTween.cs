/*
 * Creates a paused DOTween scale tween toward value for the attached transform, optionally
 * resetting the local scale to origin first, and leaves it in tween for a sequencer.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class ScaleTween : TweenBehaviour
{
    public Vector3 value;
    public Vector3 origin;

    public override void DOTweens()
    {
        Action<Transform> transformCase = tr =>
        {
            if (_overrideOrigin) tr.localScale = origin;

            // DOScale animates localScale, so value is relative to the parent, just as origin is.
            tween = tr.DOScale(value, time).Pause();
        };

        Action<RectTransform> rectTransformCase = rt =>
        {
            if (_overrideOrigin) rt.localScale = origin;

            tween = rt.DOScale(value, time).Pause();
        };

        if (!TryGetComponent(rectTransformCase) && !TryGetComponent(transformCase))
            return;
    }

    private void OnValidate()
    {
        if (!target) return;
        if (TryGetComponent<RectTransform>() || TryGetComponent<Transform>())
            return;
    }
}
