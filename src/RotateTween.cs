/*
 * Builds a paused DOTween rotation that adds value to the current orientation around local axes,
 * optionally first setting the world euler angles to origin. SetUp can then make the rotation
 * repeat forever.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class RotateTween : TweenBehaviour
{
    public Vector3 value;
    public Vector3 origin;

    public bool loop;

    public override void DOTweens()
    {
        Action<Transform> transformCase = tr =>
        {
            if (_overrideOrigin)
                tr.eulerAngles = origin;
            // LocalAxisAdd treats value as an offset, so a second run turns the object further
            // instead of returning it to a fixed angle.
            tween = tr.DORotate(value, time, RotateMode.LocalAxisAdd).Pause();
        };

        Action<RectTransform> rectTransformCase = rt =>
        {
            if (_overrideOrigin)
                rt.eulerAngles = origin;
            tween = rt.DORotate(value, time, RotateMode.LocalAxisAdd).Pause();
        };

        if (!TryGetComponent(rectTransformCase) && !TryGetComponent(transformCase))
            return;
    }

    public override void SetUp()
    {
        base.SetUp();
        // SetLoops(-1) repeats without end, and it needs tween to be assigned already, which
        // Sequenser ensures by calling DOTweens before SetUp.
        if (loop)
            tween.SetLoops(-1);
    }

    private void OnValidate()
    {
        if (!target) return;
        if (TryGetComponent<RectTransform>() || TryGetComponent<Transform>())
            return;
    }
}
