/*
 * Keeps a UI Text showing the translation of localizedKey. Start subscribes to the language
 * manager's change event and fills the text at once, and OnDestroy unsubscribes only while a
 * manager instance still exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor {

    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour {
        
        private Text textObject;
        
        public string localizedKey = "INSERT_KEY_HERE";
        
        void Start() {
            textObject = GetComponent<Text>();
            
            LanguageManager languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += OnChangeLanguage;
            // The direct call fills the text with the current language, since the event fires only
            // on later language changes.
            OnChangeLanguage(languageManager);
        }
        
        void OnDestroy() {
            if (LanguageManager.HasInstance) LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
        
        void OnChangeLanguage(LanguageManager languageManager) {
            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}
