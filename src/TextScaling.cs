/*
 * Sizes a tooltip from its text. The width is the longest word in the name times charWidth. The
 * height is the number of description lines times lineHeight, plus extraYHeight. Both are clamped
 * to the minimums.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextScaling : MonoBehaviour{
    [SerializeField]
    TextMeshProUGUI itemName, itemDesc;
    RectTransform thisTransform;
	//basic resize code

    public int charWidth = 7;
    public float lineHeight = 10f;
    public int minWidth;
    public int minHeight;
    public int extraYHeight = 40;

    void Start()
    {
        thisTransform = GetComponent<RectTransform>();
    }
 
    public void ResizeWindow()
    {
        //name stuff
        int nameWidth = 0;
        // A lazy regex strips rich-text tags like <b> so they don't count toward the width.
        foreach (string w in Regex.Replace(itemName.text, "<.*?>", string.Empty).Split(' '))
        if (w.Length > nameWidth)
            nameWidth = w.Length;

        //desc stuff
        int descWidth = 0;
        string noTags = Regex.Replace(itemDesc.text, "<.*?>", string.Empty);
        int descHeight = 0;
        string[] descLines = noTags.Split('\n');
        // One extra line is added. For example, 3 lines give 4, which is 40 at lineHeight 10.
        descHeight += descLines.Length+1;
        int extraHeight = (int)(descHeight * lineHeight);

        print(descHeight);
        print(extraHeight);
        //we want the max longer than the previous max;
        int maxWidth = Mathf.Max(nameWidth,descWidth);
        maxWidth *= charWidth;
        maxWidth = Mathf.Max(maxWidth,minWidth);
        // Continuing that example: 40 + 40 = 80, unless minHeight is larger.
        int height = Mathf.Max(minHeight,extraHeight + extraYHeight);
        thisTransform.sizeDelta = new Vector2(maxWidth,height);
    }
}
