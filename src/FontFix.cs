/*
 * Switches each assigned font's texture to point filtering at start, so glyphs draw without
 * smoothing.
 */
using UnityEngine;

public class FontFix : MonoBehaviour
{
    public Font[] fonts;

    private void Start()
    {
        for(int i = 0; i < fonts.Length; ++i)
        {
            fonts[i].material.mainTexture.filterMode = FilterMode.Point;
        }
    }
}
