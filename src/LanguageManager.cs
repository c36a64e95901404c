/*
 * Maps the device locale to a game language and formats text and numbers for the chosen language.
 * Awake reads the Android default locale into systemLanguage and systemCountryCode.
 * LanguageFromSystemLanguage turns that pair into a language key through systemLanguageMap, and
 * SetLanguage stores a key from languageDic as gameLanguage. The font, casing and number helpers
 * then look up gameLanguage in languageDic to pick a font file or culture, falling back to the
 * current culture when the lookup or culture creation fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;
using UnityEngine.UI;
using System.Xml.Serialization;

public sealed class LanguageManager : MonoSingletonAuto<LanguageManager>
{
    [Serializable]
    public class LanguageInfo
    {
        public string languageType;
        public string languageCode;
        public string cultureCode;

        public bool isDefault;
        public bool isSupported;

        public int fontIndex;
    }


    [Serializable]
    public class SystemLanguageInfo
    {
        public string systemLanguage;
        public string languageType;
        /// <summary>
        /// Entries that do not split into exactly two parts on ':' are ignored.
        /// </summary>
        public string[] countryCodeOverrides; // format is "<CC>:<language>", the language is used if the country code matches CC
    }


    // public members

    public string GameLanguage
    {
        get { return gameLanguage; }
    }

    public string SystemLanguage
    {
        get
        {
            return systemLanguage;
        }
    }

    public string SystemCountryCode
    {
        get
        {
            return systemCountryCode;
        }
    }

    public Dictionary<string, LanguageInfo> LanguageDic
    {
        get { return languageDic; }
    }

    // private members

    string gameLanguage = string.Empty;
    string defaultLanguage = string.Empty;
    string systemLanguage = string.Empty;
    string systemCountryCode = string.Empty;

    /// <summary>
    /// Keyed by the game language name; gameLanguage and defaultLanguage are meant to be keys of
    /// this map.
    /// </summary>
    Dictionary<string, LanguageInfo> languageDic = new Dictionary<string, LanguageInfo>();
    /// <summary>
    /// Keyed by the normalized system language code, such as "zh" or "zh-hans".
    /// </summary>
    Dictionary<string, SystemLanguageInfo> systemLanguageMap = new Dictionary<string, SystemLanguageInfo>();



    // lifecycle

    public void Awake()
    {
        // Null is passed, so the starting value is empty, and the Android locale then fills both
        // fields.
        GetSystemLanguageAndCountry(null, out systemLanguage, out systemCountryCode);
    }

    public UIFontStyle getBestFont(string inLanguage, Dictionary<string, string> inFontDic)
    {
        string fontFile;
        // The lookup uses the current gameLanguage rather than inLanguage; a missing "Backup"
        // entry throws KeyNotFoundException.
        if (!inFontDic.TryGetValue(gameLanguage, out fontFile))
            fontFile = inFontDic["Backup"];

        return (UIFontStyle)Resources.Load(fontFile, typeof(UIFontStyle));
    }

    void SetDefaultLanguage(string lang)
    {
        defaultLanguage = lang;
    }

    // Retuns true if newLanguage is valid and has been actually set
    public bool SetLanguage(string newLanguage, bool forceUKToUS = true)
    {
        bool result = false;
        // An unknown key leaves gameLanguage unchanged and returns false.
        if ((null != languageDic) && languageDic.ContainsKey(newLanguage))
        {
            LanguageInfo info = languageDic[newLanguage];
            if (info.isSupported)
            {
                gameLanguage = newLanguage;
                result = true;
            }
            else
            {
                // A known but unsupported language switches to defaultLanguage, yet still returns
                // false.
                gameLanguage = defaultLanguage;
            }
        }

        return result;
    }

    public string GetLanguageCode(string language)
    {
        if ((null != languageDic) && languageDic.ContainsKey(language))
        {
            LanguageInfo info = languageDic[language];
            return info.languageCode;
        }
        // Unknown languages report "en" instead of failing.
        return "en";
    }

    public bool GameIsAsianLanguage()
    {
        LanguageInfo info;
        if (LanguageDic.TryGetValue(GameLanguage, out info))
        {
            // True only when the entry's fontIndex is exactly 1; a missing entry counts as false.
            return info.fontIndex == 1;
        }
        return false;
    }

    string LanguageFromSystemLanguage(string sysLanguage, string sysCountryCode)
    {
        string newLanguage = null;
        try
        {
            newLanguage = LanguageFromSystemLanguageHelper(sysLanguage, sysCountryCode);
            if (newLanguage == null)
            {
                // A second attempt drops the last region part. For example, "zh-hant" with no map
                // entry is retried as "zh".
                int hyphenIndex = sysLanguage.LastIndexOf('-');
                if (hyphenIndex >= 0)
                {
                    sysLanguage = sysLanguage.Substring(0, hyphenIndex);
                    newLanguage = LanguageFromSystemLanguageHelper(sysLanguage, sysCountryCode);
                }
            }
        }
        catch
        {
            // do nothing
        }

        // default to the default language
        if (newLanguage == null)
        {
            newLanguage = defaultLanguage;
        }

        return newLanguage;
    }

    string LanguageFromSystemLanguageHelper(string sysLanguage, string sysCountryCode)
    {
        string languageType = null;

        SystemLanguageInfo info;
        if ((null != systemLanguageMap) && systemLanguageMap.TryGetValue(sysLanguage, out info))
        {
            languageType = info.languageType;
            if (null != info.countryCodeOverrides)
            {
                // The loop does not stop at the first match, so a later matching override wins.
                // For example, "TW:zh-hant" with country "TW" replaces the base languageType with
                // "zh-hant".
                foreach (string countryCodeOverride in info.countryCodeOverrides)
                {
                    if (null != countryCodeOverride)
                    {
                        string[] ccOverridePair = countryCodeOverride.Split(':');
                        if ((2 == ccOverridePair.Length) && (ccOverridePair[0] == sysCountryCode))
                        {
                            languageType = ccOverridePair[1];
                        }
                    }
                }
            }
        }

        return languageType;
    }

    public void GetSystemLanguageAndCountry(String _defaultLanguage, out string systemLanguage, out string systemCountry)
    {
        // Start from the given default language if it is known, otherwise empty.
        if (_defaultLanguage != null && (null != languageDic) && languageDic.ContainsKey(_defaultLanguage))
        {
            // Both outputs start from the language's languageCode; the Android locale below then
            // overwrites the language value.
            systemLanguage = languageDic[_defaultLanguage].languageCode;
            systemCountry = languageDic[_defaultLanguage].languageCode;
        }
        else
        {
            systemLanguage = string.Empty;
            systemCountry = string.Empty;
        }

        // Use the platform defaults to retrieve the country and language

        AndroidJavaClass javaClass = new AndroidJavaClass("java/util/Locale");
        AndroidJavaObject defaultLocale = javaClass.CallStatic<AndroidJavaObject>("getDefault");

        // The country goes straight into the systemCountryCode field. systemCountry keeps its
        // first value unless the caller passed that field as the out argument, as Awake does.
        systemCountryCode = defaultLocale.Call<string>("getCountry");
        systemLanguage = defaultLocale.Call<string>("getLanguage");

        if (null != systemCountryCode)
        {
            // Upper-casing the country and lower-casing the language lets them match the "CN"/"TW"
            // checks below and the keys of systemLanguageMap.
            systemCountryCode = systemCountryCode.ToUpper();
        }

        if (null != systemLanguage)
        {
            systemLanguage = systemLanguage.ToLower();
        }

        // Pick simplified or traditional chinese if we only have the "zh" language code
        // Note: this might be a problem in Hong Kong, for example.
        if (null != systemCountryCode && null != systemLanguage && systemLanguage == "zh")
        {
            // Only China and Taiwan are split; "zh" with any other country stays plain "zh" and
            // relies on the map or the default.
            if (systemCountryCode == "CN")
            {
                systemLanguage = "zh-hans";
            }
            else if (systemCountryCode == "TW")
            {
                systemLanguage = "zh-hant";
            }
        }
    }

    public string ToUpperForGameCulture(string text)
    {
        string upperCase = string.Empty;

        LanguageInfo info;
        if (LanguageDic.TryGetValue(GameLanguage, out info))
        {
            try
            {
                // An invalid or empty cultureCode makes GetCultureInfo throw, which falls back to
                // the current culture's casing.
                upperCase = text.ToUpper(CultureInfo.GetCultureInfo(info.cultureCode));
            }
            catch
            {
                upperCase = text.ToUpper();
            }
        }
        else
        {
            upperCase = text.ToUpper();
        }

        return upperCase;
    }

    string GetCultureCodeForNumbers()
    {
        LanguageInfo info;
        if (LanguageDic.TryGetValue(GameLanguage, out info) && (null != info))
        {
            string cultureCode = info.cultureCode;
            return cultureCode;
        }
        // An empty result makes the formatters below use the current culture.
        return string.Empty;
    }

    public string FormatNumberForGameCulture(long number)
    {
        return FormatNumberForGameCulture(number, "N0", GetCultureCodeForNumbers());
    }

    public string FormatNumberPaddedForGameCulture(long number, int paddedLength)
    {
        // paddedLength 5 gives "D5", so 42 becomes "00042"; negative numbers keep their sign
        // before the zeros.
        string paddedFormat = string.Format("D{0}", paddedLength);
        return FormatNumberForGameCulture(number, paddedFormat, GetCultureCodeForNumbers());
    }

    public string FormatNumberForGameCulture(long number, string numberFormat, string cultureCode)
    {
        string numberText = string.Empty;
        if (!string.IsNullOrEmpty(cultureCode))
        {
            try
            {
                // "N0" with 1234567 gives "1,234,567" in en-US and "1.234.567" in de-DE.
                numberText = number.ToString(numberFormat, CultureInfo.GetCultureInfo(cultureCode));
            }
            catch
            {
                // An unknown culture code, or a format invalid for integers, lands here; a bad
                // format throws again from this call.
                numberText = number.ToString(numberFormat);
            }
        }
        else
        {
            numberText = number.ToString(numberFormat);
        }

        return numberText;

    }

    public string FormatFPNumberForGameCulture(float number)
    {
        // "##,0.##" shows at most two decimals and drops trailing zeros. In en-US, 1234.5 prints
        // "1,234.5" and 0.004 prints "0".
        return FormatFPNumberForGameCulture(number, "##,0.##", GetCultureCodeForNumbers());
    }

    public string FormatFPNumberForGameCulture(float number, string template)
    {
        return FormatFPNumberForGameCulture(number, template, GetCultureCodeForNumbers());
    }

    public string FormatFPNumber1DPForGameCulture(float number)
    {
        // Always one decimal; 3.14159 prints "3.1".
        return FormatFPNumberForGameCulture(number, "##,0.0", GetCultureCodeForNumbers());
    }

    public string FormatFPNumber2DPForGameCulture(float number)
    {
        // Always two decimals; 2.5 prints "2.50".
        return FormatFPNumberForGameCulture(number, "##,0.00", GetCultureCodeForNumbers());
    }

    public string FormatFPNumberForGameCulture(float number, string numberFormat, string cultureCode)
    {
        string numberText = string.Empty;
        if (!string.IsNullOrEmpty(cultureCode))
        {
            try
            {
                // The culture decides the group and decimal separators, so in fr-FR 1234.5 with
                // "##,0.0" uses a comma as the decimal mark.
                numberText = number.ToString(numberFormat, CultureInfo.GetCultureInfo(cultureCode));
            }
            catch
            {
                // On failure the number is formatted with the current culture, the same as when
                // cultureCode is empty.
                numberText = number.ToString(numberFormat);
            }
        }
        else
        {
            numberText = number.ToString(numberFormat);
        }

        return numberText;
    }
}
