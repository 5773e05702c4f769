/*
 * Fades every child TextMeshPro over 60 frames and then destroys its own GameObject. Each frame
 * lowers alpha and sorting order together.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Indicator : MonoBehaviour
{

    TextMeshPro[] texts;

    void Start ()
    {
        texts = GetComponentsInChildren<TextMeshPro>();

        StartCoroutine(FadeOut());
    }

    IEnumerator FadeOut ()
    {
        for(int i = 0; i < 60; ++i)
        {
            for(int j = 0; j < texts.Length; ++j)
            {
                Color c = texts[j].color;

                // Alpha runs 1, 59/60, … 1/60, and the object is destroyed rather than drawn at
                // zero alpha.
                c.a = 1f - ((float)i / 60);

                texts[j].color = c;

                // Sorting order drops by one per frame, 60 in total.
                texts[j].sortingOrder -= 1;
            }

            yield return null;
        }

        Destroy(this.gameObject);
    }
}
