/*
 * Runs the rules screen. On start it fades in, applies the supported system language, and replaces
 * the content of each tagged TextMesh and each UI Text that is a translated key; then it shows the
 * classic rules. Three buttons switch the rules text shown, and the Home button or Escape fades
 * out and loads the menu scene.
 */
using CardGames;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;


public class RulesManagerScript : MonoBehaviour {

    public Button scopaClassicaButton;
    public Button scopaAssoButton;
    public Button scoponeScientificoButton;
    public Text rulesText;

    LanguageManager languageManager;

    void Start() {

        CameraFade.StartAlphaFade(Common.fadeColor, true, 1, 0.5f);

        // Any exception thrown while localizing is caught and ignored, so the default rules are
        // still set below.
        try {
            this.languageManager = LanguageManager.Instance;

            SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();
            if (systemLanguage != null) {
                languageManager.ChangeLanguage(systemLanguage);
            }

            GameObject[] textObjs = GameObject.FindGameObjectsWithTag("Text");

            foreach (GameObject textObj in textObjs) {
                // Every object tagged "Text" is expected to carry a TextMesh whose text is a
                // localization key; a key with no translation keeps its text.
                TextMesh tm = textObj.GetComponent<TextMesh>();
                string value = this.languageManager.GetTextValue(tm.text);
                if (value != null)
                    tm.text = value;
            }

            // UI Text labels get the same key lookup as the TextMesh objects, including rulesText
            // before SetRules overwrites it.
            Text[] texts = Text.FindObjectsOfType<Text>();

            foreach (Text text in texts) {
                string textValue = this.languageManager.GetTextValue(text.text);
                if (textValue != null)
                    text.text = textValue;

            }
        }
        catch {

        }

        SetRules("classica");
    }


    // Update is called once per frame
    void Update () {
        CheckBackButton();
    }

    public void HomeButton() {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        CameraFade.StartAlphaFade(Common.fadeColor, false, 1, 0, () => { Application.LoadLevel("MenuScene"); });
    }

    public void ScopaClassicaButton() {
        SoundsManagerScript.singleton.PlaySound("click");
        SetRules("classica");
    }

    public void ScopaAssoButton() {
        SoundsManagerScript.singleton.PlaySound("click");
        SetRules("asso");
    }

    public void ScoponeScientificoButton() {
        SoundsManagerScript.singleton.PlaySound("click");
        SetRules("scientifico");
    }

    /// <summary>
    /// Shows the chosen game's rules and disables only that game's button, which marks the current
    /// choice and leaves the other two selectable. Any other string changes nothing.
    /// </summary>
    void SetRules(string game) {

        switch (game) {
            case "classica":
                rulesText.text = languageManager.GetTextValue("Text.ScopaClassicaRules");
                scopaClassicaButton.interactable = false;
                scopaAssoButton.interactable = true;
                scoponeScientificoButton.interactable = true;
                break;
            case "asso":
                rulesText.text = languageManager.GetTextValue("Text.ScopaAssoRules");
                scopaClassicaButton.interactable = true;
                scopaAssoButton.interactable = false;
                scoponeScientificoButton.interactable = true;
                break;
            case "scientifico":
                rulesText.text = languageManager.GetTextValue("Text.ScoponeScientificoRules");
                scopaClassicaButton.interactable = true;
                scopaAssoButton.interactable = true;
                scoponeScientificoButton.interactable = false;
                break;
        }
    }

    /// <summary>
    /// Checked from Update every frame. On Android, Escape is also the back key, so pressing back
    /// returns to the menu.
    /// </summary>
    private void CheckBackButton() {

        if (Input.GetKeyDown(KeyCode.Escape))
            HomeButton();
    }
}
