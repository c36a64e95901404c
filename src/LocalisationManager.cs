using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's texts by key (data file Localisation.JSON: the language, its culture code and a key-to-text map),
/// and the formatting of numbers, times and positions for the player's language. A key that has no text reads as
/// the key itself.
/// </summary>
public class LocalisationManager : MonoSingletonAuto<LocalisationManager>
{
    /// <summary>The languages a clan can choose (and the game can show), as the backend numbers them.</summary>
    public enum SupportedLanguage
    {
        English,
        French,
        German,
        Spanish,
        Italian,
        Portuguese,
        Russian,
        Turkish,
        Japanese,
        Korean,
        ChineseSimplified,
        ChineseTraditional
    }

    /// <summary>The texts data file as the backend serves it: its language's column and the other languages' (translations, by language).</summary>
    [Serializable]
    public class LocalisationFile
    {
        public string language;
        public string cultureCode;
        public Dictionary<string, string> texts;
        public Dictionary<string, LocalisationFile> translations;
    }

    public const string DataFile = "Localisation.JSON";

    private const SupportedLanguage BackupLanguage = SupportedLanguage.English;

    // The language the player chose (PlayerPrefs)
    private const string LanguageKey = "GameLanguage";

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LocalisationManager));

    private LocalisationFile file = new LocalisationFile();

    private Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.Ordinal);
    private Dictionary<string, string> backupTexts = new Dictionary<string, string>(StringComparer.Ordinal);
    private SupportedLanguage currentLanguage = BackupLanguage;
    private string cultureCode = "en";

    public SupportedLanguage CurrentLanguage
    {
        get { return currentLanguage; }
    }

    //==================================================================================
    public int EnumerateData()
    {
        return 1;
    }

    //==================================================================================
    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(DataFile, (string data) =>
        {
            file = LitJson.JsonMapper.ToObject<LocalisationFile>(data);

            SupportedLanguage language;
            if (!Enum.TryParse(file.language, true, out language))
            {
                language = BackupLanguage;
            }

            // The backup column is applied first only to capture its texts. The file's language
            // and then the player's saved choice are applied over it, each replacing the texts
            // only when the file holds that column.
            if (Apply(BackupLanguage))
            {
                // Sharing the dictionary is sound because Apply always builds a new one for texts.
                // When the file has no backup column, backupTexts keeps its earlier contents.
                backupTexts = texts;
            }
            Apply(language);
            SupportedLanguage chosen;
            // Parsed case-sensitively against the enum names SetLanguage stores. A saved language
            // the file no longer holds leaves the file's own language showing.
            if (Enum.TryParse(PlayerPrefs.GetString(LanguageKey, string.Empty), out chosen))
            {
                Apply(chosen);
            }

            Logger.InfoFormat("[SDATA] Localisation: {0} texts ({1})", texts.Count, currentLanguage);
        });
    }

    /// <summary>Shows the game in a language the texts file holds, from now and at the next starts; false when it holds none.</summary>
    public bool SetLanguage(SupportedLanguage language)
    {
        // Applied before saving, so a language the file lacks is never stored and nothing changes.
        if (!Apply(language))
        {
            return false;
        }

        PlayerPrefs.SetString(LanguageKey, language.ToString());
        foreach (LocalisedTextMeshPro label in FindObjectsOfType<LocalisedTextMeshPro>())
        {
            label.Localise();
        }
        return true;
    }

    private bool Apply(SupportedLanguage language)
    {
        LocalisationFile column = null;
        // The file's own column matches its language name in any case, and a file naming no
        // language counts as the backup language. Translations are looked up by the exact enum
        // name.
        if (string.Equals(file.language, language.ToString(), StringComparison.OrdinalIgnoreCase) || (file.language == null && language == BackupLanguage))
        {
            column = file;
        }
        else if (file.translations == null || !file.translations.TryGetValue(language.ToString(), out column))
        {
            // On failure the language, culture and texts all stay as they were.
            return false;
        }

        currentLanguage = language;
        cultureCode = string.IsNullOrEmpty(column.cultureCode) ? "en" : column.cultureCode;
        // A copy with ordinal keys. A column without texts gives an empty set rather than null.
        texts = new Dictionary<string, string>(column.texts ?? new Dictionary<string, string>(), StringComparer.Ordinal);
        return true;
    }

    //==================================================================================
    public bool ContainsString(string key)
    {
        return key != null && texts.ContainsKey(key);
    }

    /// <summary>The text of the key, its {0}, {1}... filled with the arguments.</summary>
    public string LookupString(string key, params object[] args)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string text;
        // Missing keys fall back to the backup language and then to the key itself, so a screen
        // shows the key rather than nothing.
        if (!texts.TryGetValue(key, out text) && !backupTexts.TryGetValue(key, out text))
        {
            return key;
        }

        return Format(text, args);
    }

    /// <summary>The text of the key in the backup language (English), for reports that must not vary by language.</summary>
    public string FetchFromBackup(string key, params object[] args)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string text;
        if (!backupTexts.TryGetValue(key, out text))
        {
            return key;
        }

        return Format(text, args);
    }

    private static string Format(string text, object[] args)
    {
        // Without arguments the text is returned unformatted, so literal braces in it need no
        // escaping.
        if (args == null || args.Length == 0)
        {
            return text;
        }

        try
        {
            // A placeholder beyond the arguments ({2} with two given) throws here, and the raw
            // text is shown instead.
            return string.Format(CultureInfo.InvariantCulture, text, args);
        }
        catch (FormatException)
        {
            Logger.WarnFormat("Text \"{0}\" does not take {1} argument(s)", text, args.Length);
            return text;
        }
    }

    //==================================================================================
    public string CurrentCultureCode()
    {
        return cultureCode;
    }

    private CultureInfo Culture()
    {
        try
        {
            return CultureInfo.GetCultureInfo(cultureCode);
        }
        catch (CultureNotFoundException)
        {
            return CultureInfo.InvariantCulture;
        }
    }

    /// <summary>
    /// A number with the language's digit grouping; when abbreviated, a large one is shortened
    /// to thousands (K) or millions (M).
    /// </summary>
    public string FormatIntToString(long value, bool abbreviate = true)
    {
        var culture = Culture();
        long magnitude = Math.Abs(value);

        // Integer division truncates toward zero: 12,345,678 passes 12 to number.millions and
        // 123,456 passes 123 to number.thousands. 99,999 is shown whole.
        if (abbreviate && magnitude >= 10000000)
        {
            return LookupString("number.millions", (value / 1000000).ToString("N0", culture));
        }

        if (abbreviate && magnitude >= 100000)
        {
            return LookupString("number.thousands", (value / 1000).ToString("N0", culture));
        }

        return value.ToString("N0", culture);
    }

    /// <summary>A leaderboard position ("12" or "1,204") as an ordinal ("12th").</summary>
    public string FormatRelativePosition(string position)
    {
        if (string.IsNullOrEmpty(position))
        {
            return string.Empty;
        }

        // Only the trailing run of digits counts, so grouping separators don't matter: "1,204"
        // reads 04 and gives th, "112" reads 12 (th), "21" reads 1 (st). A position without
        // trailing digits is returned as given.
        int end = position.Length;
        int start = end;
        while (start > 0 && char.IsDigit(position[start - 1]))
        {
            start--;
        }

        if (start == end)
        {
            return position;
        }

        int lastTwo = int.Parse(position.Substring(Math.Max(start, end - 2), Math.Min(2, end - start)), CultureInfo.InvariantCulture);
        string suffix;
        if (lastTwo % 100 >= 11 && lastTwo % 100 <= 13)
        {
            suffix = "position.th";
        }
        else
        {
            switch (lastTwo % 10)
            {
                case 1:
                    suffix = "position.st";
                    break;
                case 2:
                    suffix = "position.nd";
                    break;
                case 3:
                    suffix = "position.rd";
                    break;
                default:
                    suffix = "position.th";
                    break;
            }
        }

        return LookupString(suffix, position);
    }

    //==================================================================================
    // Times: "time.days" ({0}d), "time.hours" ({0}h), "time.minutes" ({0}m), "time.seconds" ({0}s).

    private static readonly string[] TimeUnitKeys = { "time.days", "time.hours", "time.minutes", "time.seconds" };

    private static long[] TimeUnits(TimeSpan span)
    {
        if (span < TimeSpan.Zero)
        {
            span = TimeSpan.Zero;
        }

        // Days are whole days, truncated. Hours, minutes and seconds are the components below
        // them.
        return new long[] { (long)span.TotalDays, span.Hours, span.Minutes, span.Seconds };
    }

    private string TimeUnit(int unit, long amount)
    {
        return LookupString(TimeUnitKeys[unit], amount);
    }

    /// <summary>
    /// A duration as its two largest units ("2d 3h", "5m"); seconds are shown under an hour when asked for
    /// (countdowns), and always under a minute.
    /// </summary>
    public string MakeTime(TimeSpan span, bool showSeconds = false)
    {
        long[] units = TimeUnits(span);

        // first is the largest non-zero unit, or seconds when every unit is zero.
        int first = 0;
        while (first < 3 && units[first] == 0)
        {
            first++;
        }

        // With 2d 3h 5m this gives "2d 3h". With 5m 30s it gives "5m", or "5m 30s" with
        // showSeconds. With 45s it gives "45s". A zero second unit is skipped, so 2d 0h gives
        // "2d".
        int last = Math.Min(first + 1, 3);
        if (last == 3 && !showSeconds && first < 3)
        {
            last = 2;
        }

        var parts = new List<string>();
        for (int i = first; i <= last; i++)
        {
            if (units[i] != 0 || i == first)
            {
                parts.Add(TimeUnit(i, units[i]));
            }
        }

        return string.Join(" ", parts);
    }

    /// <summary>A duration as its largest unit only, rounded down ("2d").</summary>
    public string MakeTimeSingular(TimeSpan span)
    {
        long[] units = TimeUnits(span);

        int first = 0;
        while (first < 3 && units[first] == 0)
        {
            first++;
        }

        return TimeUnit(first, units[first]);
    }

    /// <summary>A duration as its largest unit only, rounded up, so that it never shows less than is left ("1d 2h" is "2d").</summary>
    public string MakeTimeMissleading(TimeSpan span)
    {
        if (span <= TimeSpan.Zero)
        {
            return TimeUnit(3, 0);
        }

        // Each unit's total is rounded up: 1d 2h gives 2d, 23h 30m gives 24h because it is under a
        // day, and 59m 30s gives 60m.
        if (span.TotalDays >= 1)
        {
            return TimeUnit(0, (long)Math.Ceiling(span.TotalDays));
        }

        if (span.TotalHours >= 1)
        {
            return TimeUnit(1, (long)Math.Ceiling(span.TotalHours));
        }

        if (span.TotalMinutes >= 1)
        {
            return TimeUnit(2, (long)Math.Ceiling(span.TotalMinutes));
        }

        return TimeUnit(3, (long)Math.Ceiling(span.TotalSeconds));
    }

    /// <summary>How long ago a chat message was sent: its largest unit ("5m").</summary>
    public string MakeTimeForChat(TimeSpan span)
    {
        // Duration turns a negative span (a timestamp ahead of this device's clock) positive,
        // where TimeUnits would clamp it to zero.
        return MakeTimeSingular(span.Duration());
    }

    /// <summary>How long ago a clan member was last active: its largest unit ("3h").</summary>
    public string MakeTimeForClanActivity(TimeSpan span)
    {
        return MakeTimeSingular(span.Duration());
    }
}
