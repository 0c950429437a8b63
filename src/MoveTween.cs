/*
 * Builds a paused DOTween move tween for the attached transform and stores it in the inherited
 * tween field for later sequencing. When the base override flag is set, the object first snaps to
 * origin, and local selects local or world coordinates for both the snap and the move.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class MoveTween : TweenBehaviour
{
    public Vector3 value;
    public Vector3 origin;
    public bool local = true;

    public Vector3 Value
    {
        get => value;
        set => this.value = value;
    }

    public override void DOTweens()
    {
        Action<Transform> transformCase = tr =>
        {
            if (_overrideOrigin)
            {
                if (local)
                    tr.localPosition = origin;
                else
                    tr.position = origin;
            }

            // Pause() keeps the tween from running when it is created, so whatever consumes tween
            // decides when it plays.
            tween = local
                ? tr.DOLocalMove(value, time).Pause()
                : tr.DOMove(value, time).Pause();
        };

        Action<RectTransform> rectTransformCase = rt =>
        {
            if (_overrideOrigin)
            {
                if (local)
                    rt.localPosition = origin;
                else
                    rt.position = origin;
            }

            tween = local
                ? rt.DOLocalMove(value, time).Pause()
                : rt.DOMove(value, time).Pause();
        };

        // The RectTransform handler is offered before the plain Transform one, and the && means
        // the Transform handler is tried only when the first call returns false.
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
