/*
 * On Russian systems, swaps the attached Text for text_ru and turns NEWLINE markers into line
 * breaks.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{
    public string text_ru;

    private void Awake()
    {
        if (Application.systemLanguage == SystemLanguage.Russian)
            GetComponent<Text>().text = text_ru.Replace("NEWLINE", "\n");
    }
}
