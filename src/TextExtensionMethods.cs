/*
 * Extension methods that write a float or int to a UI Text using default ToString formatting.
 */
using UnityEngine;
using UnityEngine.UI;

public static class TextExtensionMethods
{
    public static void SetTextValue(this Text text, float val)
    {
        text.text = val.ToString();
    }

    public static void SetTextValue(this Text text, int val)
    {
        text.text = val.ToString();
    }
}
