using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Login panel: starts a DordaNix or Facebook login on the persistent server script and shows a wait
/// panel meanwhile.
/// </summary>
public class LoginManagerScript : MonoBehaviour
{
    public InputField loginUsernameField;
    public InputField loginPasswordField;
    public GameObject waitPanel;
    public GameObject registerPanel;

    private Animator _animator;    

    SmartLocalization.LanguageManager languageManager;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    // Use this for initialization
    void Start()
    {
        try
        {
            languageManager = SmartLocalization.LanguageManager.Instance;
            SmartLocalization.SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();
            if (systemLanguage != null)
            {
                languageManager.ChangeLanguage(systemLanguage);
            }

            Text[] texts = FindObjectsOfType<Text>();
            foreach (Text text in texts)
            {
                string newText = languageManager.GetTextValue(text.text);
                if (newText != null)
                    text.text = newText;
            }
        }
        catch
        {
        }

        // Cleared on every Start so a reopened scene never shows earlier credentials.
        loginUsernameField.text = string.Empty;
        loginPasswordField.text = string.Empty;
    }

    public void SetFocusOnTop()
    {
    }

    // Called when button is clicked
    public void DordaNixLoginButton()
    {
        // The wait panel goes up before Login so it is showing even if the server script answers
        // at once.
        EnableWaitPanel(true);
        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.Login(TipoLogin.DORDANIX, loginUsernameField.text, loginPasswordField.text);
    }

    // Called when button is clicked
    public void FacebookLoginButton()
    {
        EnableWaitPanel(true);
        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.Login(TipoLogin.FACEBOOK);
    }

    // Called when button is clicked
    public void OpenRegisterPanelButton()
    {
        registerPanel.SetActive(true);
        registerPanel.GetComponent<Animator>().SetTrigger("enter");
        // The register panel is activated and animated in before this panel plays its exit
        // animation.
        ClosePanel();
    }

    // Called when cancel button is clicked
    public void CancelButton()
    {
        ClosePanel();
    }

    // Called when wait panel cancel button is clicked
    public void WaitPanelCancelButton()
    {
        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.CancelLogin();
    }

    // Enable or disable wait panel
    public void EnableWaitPanel(bool enabled)
    {
        // Shows the wait panel or hides it on its own; it is not a login cancel, which
        // WaitPanelCancelButton does.
        waitPanel.SetActive(enabled);

        // Traduco il wait panel
        if (enabled && languageManager != null)
        {
            // Re-localized on showing, since an inactive panel's Text components are skipped by
            // FindObjectsOfType in Start. With no language manager the texts stay as they are.
            Text[] texts = FindObjectsOfType<Text>();
            foreach (Text text in texts)
            {
                string newText = languageManager.GetTextValue(text.text);
                if (newText != null)
                    text.text = newText;
            }
        }
    }

    // Close login panel
    public void ClosePanel()
    {
        // Without an Animator the panel is left as is, and the wait panel stays up too.
        if (_animator != null)
        {
            EnableWaitPanel(false);
            _animator.SetTrigger("exit");
        }
    }    
}
