using System;

/// <summary>
/// A player-written text as the backend stores it (names, mottos, chat): UTF-8, percent-encoded, so that any
/// language passes through the backend unchanged. <c>text</c> and the string conversion give the text itself;
/// a plain text without escapes reads as itself.
/// </summary>
public class MetaUTF8String
{
    private readonly string encoded;

    public MetaUTF8String(string encoded)
    {
        this.encoded = encoded ?? string.Empty;
    }

    public string text
    {
        get { return Decode(encoded); }
    }

    /// <summary>A text in the form the backend stores.</summary>
    public static string Encode(string text)
    {
        return Uri.EscapeDataString(text ?? string.Empty);
    }

    private static string Decode(string encoded)
    {
        try
        {
            return Uri.UnescapeDataString(encoded);
        }
        catch (UriFormatException)
        {
            return encoded;
        }
    }

    public static implicit operator MetaUTF8String(string encoded)
    {
        return encoded == null ? null : new MetaUTF8String(encoded);
    }

    public static implicit operator string(MetaUTF8String str)
    {
        return str == null ? null : str.text;
    }

    public override string ToString()
    {
        return text;
    }
}
