using UnityEngine;
using UnityEngine.UI;

namespace Standard_Assets.Scripts.UI.Toast
{
    // Puts a short message up for a few seconds. Sits on an active object; its text object is shown and hidden.
    public class Toast : MonoBehaviour
    {
        public Text text;
        [SerializeField] float duration = 3;
        static Toast instance;
        float hideAt;

        void Awake()
        {
            instance = this;
            text.gameObject.SetActive(false);
        }

        public static void Show(string message)
        {
            instance.text.text = message;
            instance.text.gameObject.SetActive(true);
            instance.hideAt = Time.time + instance.duration;
        }

        void Update()
        {
            if (text.gameObject.activeSelf && Time.time >= hideAt)
                text.gameObject.SetActive(false);
        }
    }
}
