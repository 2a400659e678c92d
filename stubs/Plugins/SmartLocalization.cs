// Stand-in of the SmartLocalization plug-in: the texts of the current language, read from the
// language files in Resources/Localization (one JSON object of key -> text per language code).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class SmartCultureInfo
    {
        public string languageCode;
        public SmartCultureInfo(string languageCode) { this.languageCode = languageCode; }
    }

    public class LanguageManager
    {
        public const string DefaultLanguage = "en";
        static LanguageManager instance;
        Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LanguageManager Instance { get { return instance ??= new LanguageManager(); } }
        public static bool HasInstance { get { return instance != null; } }
        public event ChangeLanguageEventHandler OnChangeLanguage;

        LanguageManager() { Load(new SmartCultureInfo(DefaultLanguage)); }

        /// <summary>The system's language when a language file exists for it, else null.</summary>
        public SmartCultureInfo GetSupportedSystemLanguage()
        {
            var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return Resources.Load<TextAsset>("Localization/" + code) != null ? new SmartCultureInfo(code) : null;
        }

        public void ChangeLanguage(SmartCultureInfo cultureInfo)
        {
            if (Load(cultureInfo) && OnChangeLanguage != null) OnChangeLanguage(this);
        }

        bool Load(SmartCultureInfo cultureInfo)
        {
            var file = Resources.Load<TextAsset>("Localization/" + cultureInfo.languageCode);
            if (file == null) return false;
            texts = JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
            return true;
        }

        /// <summary>The text of the key in the current language, null for an unknown key.</summary>
        public string GetTextValue(string key) { return key != null && texts.TryGetValue(key, out var v) ? v : null; }
    }
}
