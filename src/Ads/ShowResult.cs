/*
 * Declares three ordered outcome values, Failed, Skipped and Finished, numbered zero to two.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Ads
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}
