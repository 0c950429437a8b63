/*
 * Shakes the RectTransform's position in an endless loop while enabled, in edit mode as well. The
 * tween is tagged with this component so that OnDisable kills only this shake.
 */
using UnityEngine;
using DG.Tweening;


[RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
public class Shake : MonoBehaviour
{
    [SerializeField] private float duration = 0.5f;

    [SerializeField] private float strength = 1;
    [SerializeField] private int vibrato = 10;
    [SerializeField] private float randomness = 90;

    private void OnEnable()
    {
        GetComponent<RectTransform>()
            .DOShakePosition(duration, strength, vibrato, randomness, false, false)
            .SetLoops(-1)
            .SetId(this);
    }

    private void OnDisable() => DOTween.Kill(this);
}
