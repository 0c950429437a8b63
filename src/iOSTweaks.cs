/*
 * Holds inspector-set lists of GameObjects to disable and to enable.
 */
using UnityEngine;

public class iOSTweaks : MonoBehaviour
{
    public GameObject[] DisableGameObjects;

    public GameObject[] EnableGameObjects;
}
