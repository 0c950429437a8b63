/*
 * Collects every enabled ISequencable component on this object into one DOTween Sequence and plays
 * it each time the component is enabled, then kills it on disable. Each component builds its tween
 * and runs its setup first, then its addType decides whether the tween is appended, joined or
 * becomes an interval. Optional flags switch off the scene's EventSystem while the sequence plays
 * and disable this component when it completes, and that disable in turn kills the sequence.
 */
using System;
using System.Linq;
using DG.Tweening;
using Standard_Assets.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class Sequenser : MonoBehaviour
{
    public UnityEvent onStart, onComplete;

    [SerializeField] private bool autoDisable = true;

    [SerializeField] private bool disableEvents;

    private Sequence seq;

    private EventSystem es;

    private void Awake()
    {
        // Found once. If no EventSystem exists, es stays null and the es checks skip every toggle.
        es = FindObjectOfType<EventSystem>();
    }

    private void Play()
    {
        seq = DOTween.Sequence().Pause();

        // The cast requires every ISequencable here to be a TweenBehaviour, because any other
        // implementer throws InvalidCastException.
        var seqables = GetComponents<ISequencable>()
            .Where(i => ((TweenBehaviour) i).enabled).ToArray();

        foreach (var sequence in seqables)
        {
            sequence.DOTweens();
            sequence.SetUp();

            switch (sequence.addType)
            {
                case AddType.Append:
                    seq.Append(sequence.tween);
                    break;
                case AddType.AppendCallback:
                    break;
                case AddType.AppendInterval:
                    seq.AppendInterval(sequence.time);
                    break;
                case AddType.Insert:
                    break;
                case AddType.Join:
                    seq.Join(sequence.tween);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (disableEvents)
        {
            onStart.AddListener(() =>
            {
                if (es)
                    es.enabled = false;
            });
            onComplete.AddListener(EnableEventSystem);
        }

        if (autoDisable)
            onComplete.AddListener(() => enabled = false);

        // OnKill also restores input when the sequence is killed before it finishes, for example
        // when the component is disabled early.
        seq.OnStart(onStart.Invoke).OnKill(EnableEventSystem).OnComplete(onComplete.Invoke).Play();
    }

    private void EnableEventSystem()
    {
        // Input returns only once no Sequenser in the scene is enabled, so overlapping sequences
        // keep the EventSystem off until the last one stops.
        if (!FindObjectsOfType<Sequenser>().ToList().Any(s => s.enabled))
        {
            if (es)
                es.enabled = true;
        }
    }

    private void OnEnable()
    {
        Play();
    }

    private void OnDisable()
    {
        seq.Kill();
    }

    /// <summary>
    /// Adds the action to onComplete, and enabling then fires OnEnable and so Play. If the
    /// component is already enabled, nothing restarts.
    /// </summary>
    public void Play(UnityAction onCompleteAction)
    {
        onComplete.AddAction(onCompleteAction);
        enabled = true;
    }
}
