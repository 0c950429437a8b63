using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Guitar
{
    // One note of the track on screen: a dot on the row of its string, at its place on the timeline (0..1).
    public class Takt : MonoBehaviour
    {
        public List<Image> imageList;
        public double timeline;
        public byte note;
        public bool played;
    }
}
