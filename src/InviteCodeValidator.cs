/*
 * Formats typed input for a TextMeshPro input field into upper-case, dash-separated groups,
 * rewriting the whole text on each accepted keystroke and moving the caret to the end.
 */
using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// InputValidator that formats invite codes.
/// </summary>

[CreateAssetMenu(fileName = "InviteCodeValidator", menuName = "TMP/InputCodeValidator", order = 0)]
public class InviteCodeValidator : TMP_InputValidator
{
    /// <summary>
    /// The previous call's arguments are kept so that an identical repeated call returns '\0'.
    /// </summary>
    bool lastTextSet = false;
    string lastText = string.Empty;
    int lastPos = 0;
    char lastChar = '\0';

    /// <summary>
    /// A function which returns the validated character.
    /// </summary>
    public override char Validate(ref string text, ref int pos, char ch)
    {
        Debug.LogFormat("Call Received: {0}, {1}, {2}", text,pos,ch);
        if (lastTextSet && text == lastText && pos == lastPos && ch == lastChar)
        {
            Debug.LogFormat("No change, cancelled");
            return '\0';
        }

        lastTextSet = true;
        lastText = text;
        lastPos = pos;
        lastChar = ch;

        // Example: text "ab-c", pos 4, ch 'd' becomes "ABCD" before regrouping.
        string digits = text.Insert(pos, ch.ToString()).ToUpper()
            .Replace("-",string.Empty);
        
        if (text.Length >= 13)
        {
            Debug.LogFormat("Max length, cancelled");
            return '\0';
        }
        
        StringBuilder sb = new StringBuilder(15);
        for (int i = 0; i < Mathf.Min(digits.Length,13); i++)
        {   
            sb.Append(digits[i]);
            // Dashes follow the 4th, 7th and 10th characters, so "ABCDEFGHIJ" becomes
            // "ABCD-EFG-HIJ-".
            if (i == 3 || i == 6 || i == 9)
            {
                sb.Append("-");
            }
        }
        
        text =sb.ToString();
        pos = text.Length;
        Debug.LogFormat("Set text to {0}",text);
        return ch;
    }

    public void SendInvite()
    {
    }
}
