/*
 * Handles the registration form. Start localizes texts, caches the current EventSystem and hides
 * all field warnings. RegisterButton clears the warnings and runs CheckData. Only if CheckData
 * passes does it show the wait panel and send the fields, a fixed it-IT culture and the avatar
 * sprite to the persistent server script's Register. SetAvatar opens a picture dialog through
 * Reign, and imageLoadedCallback turns the chosen file into the avatar sprite. Several handlers
 * move the ScrollRect between top (1) and bottom (0) to bring a field into view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;
using Reign;
using System;
using System.IO;

public class RegisterManagerScript : MonoBehaviour
{
    public InputField emailField;
    public InputField passwordField;
    public InputField confirmPasswordField;
    public InputField firstnameField;
    public InputField lastnameField;

    public GameObject emailWarning;
    public GameObject passwordWarning;
    public GameObject confirmPasswordWarning;
    public GameObject firstnameWarning;
    public GameObject lastnameWarning;
    public GameObject passwordErrorText;
    
    public Image avatarImage;
    
    public ScrollRect scroll;

    public GameObject waitPanel;

    private Animator _animator;
    /// <summary>
    /// EventSystem cached in Start; SetFocusOnTop and CheckData use it, so they must not run before
    /// Start.
    /// </summary>
    private EventSystem system;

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

        system = EventSystem.current;
        DisableWarnings();
    }

    public void SetFocusOnTop()
    {
        scroll.verticalNormalizedPosition = 1f;
        system.SetSelectedGameObject(emailField.gameObject, null);
        // After scrolling to the top and selecting the email field, a pointer click is sent to
        // that field as if it had been tapped.
        emailField.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    // Called when last name is selected
    public void OnLastNameSelected()
    {
        scroll.verticalNormalizedPosition = 0f;
    }

    // Called when confirm password is selected
    public void OnConfirmPasswordSelected()
    {
        scroll.verticalNormalizedPosition = 1f;
    }

    // Called when register button is clicked
    public void RegisterButton()
    {
        DisableWarnings();
        if (CheckData())
        {
            EnableWaitPanel(true);
            // The culture is always sent as it-IT, whatever language is active. The sprite is
            // whatever avatarImage currently shows, which only a successful imageLoadedCallback
            // replaces.
            UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.Register(emailField.text, passwordField.text, confirmPasswordField.text,
            firstnameField.text, lastnameField.text, "it-IT", avatarImage.sprite);
        }
    }

    // Called when open image browser is clicked
    public void SetAvatar()
    {
        // Requests 128 by 128 images with png, jpg or jpeg extensions; the picked file is handed
        // to imageLoadedCallback.
        Reign.StreamManager.LoadFileDialog(FolderLocations.Pictures, 128, 128, new string[] { ".png", ".jpg", ".jpeg" }, imageLoadedCallback);
    }

    // Called when cancel button is clicked
    public void CancelButton()
    {
        ClosePanel();
    }

    // Called when wait panel cancel button is clicked
    public void WaitPanelCancelButton()
    {
        // Cancels through the server's CancelLogin, the same call the login panel's wait cancel
        // button uses.
        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.CancelLogin();
    }

    public void EnableWaitPanel(bool enabled)
    {
        waitPanel.SetActive(enabled);
        
        // Traduco il wait panel
        if (enabled && languageManager != null)
        {
            Text[] texts = FindObjectsOfType<Text>();
            foreach (Text text in texts)
            {
                string newText = languageManager.GetTextValue(text.text);
                if (newText != null)
                    text.text = newText;
            }
        }
    }

    // Close register panel
    public void ClosePanel()
    {
        if (_animator != null)
        {
            EnableWaitPanel(false);
            _animator.SetTrigger("exit");
        }
    }

    // Callback called when a file has been picked using the StreamManager.LoadFileDialog method.
    private void imageLoadedCallback(Stream stream, bool succeeded)
    {
        // User canceled the operation or an internal error occured.
        if (!succeeded)
        {
            // On failure the avatar is left unchanged, and the stream is disposed if one was
            // given.
            if (stream != null)
                stream.Dispose();

            return;
        }

        // Handle exceptions if any.
        try
        {
            // Get a byte array.
            byte[] image = new byte[stream.Length];

            // Read the stream until the buffer is full or the stream ends.
            int offset = 0, read;
            // Stream.Read may return fewer bytes than asked, so reading loops until the buffer is
            // full or Read returns 0; the buffer size relies on stream.Length being known.
            while (offset < image.Length && (read = stream.Read(image, offset, image.Length - offset)) > 0)
                offset += read;

            // Create a texture.
            Texture2D mTexture = new Texture2D(4, 4);

            // Load the image as a PNG.
            mTexture.LoadImage(image);
            // The 4x4 texture is only a placeholder: LoadImage resizes it to the decoded PNG or
            // JPG, and Apply uploads the pixels.
            mTexture.Apply();

            // The sprite covers the whole texture, with its pivot at the centre.
            avatarImage.sprite = Sprite.Create(mTexture, new Rect(0, 0, mTexture.width, mTexture.height), new Vector2(0.5f, 0.5f));
        }
        catch (Exception ex)
        {
            // MessageBoxManager is only available on desktop platforms.
            // You will need to create your own window manager to 
            // interact with the user on iPhone, Android and other
            // unsupported platforms.
            MessageBoxManager.Show("Error", ex.Message);
        }
        finally
        {
            // Always close the stream.
            if (stream != null)
                stream.Dispose();
        }
    }

    /// <summary>
    /// Hides every warning, including the password rule text; RegisterButton calls it before each
    /// validation so only current errors show.
    /// </summary>
    void DisableWarnings()
    {
        emailWarning.SetActive(false);
        passwordWarning.SetActive(false);
        confirmPasswordWarning.SetActive(false);
        firstnameWarning.SetActive(false);
        lastnameWarning.SetActive(false);
        passwordErrorText.SetActive(false);
    }

    bool CheckData()
    {
        // Validates in stages, each run only if the previous one passed: all fields non-empty,
        // then email format, then password rules, then password equality. Focus ends on the last
        // failing field checked, because each SetSelectedGameObject replaces the previous
        // selection. For example, an empty email and last name leave focus on the last name.
        bool result = true;

        if (string.IsNullOrEmpty(emailField.text))
        {
            system.SetSelectedGameObject(emailField.gameObject, new BaseEventData(system));
            emailWarning.SetActive(true);
            result = false;
        }

        if (string.IsNullOrEmpty(passwordField.text))
        {
            system.SetSelectedGameObject(passwordField.gameObject, new BaseEventData(system));
            passwordWarning.SetActive(true);
            result = false;
        }

        if (string.IsNullOrEmpty(confirmPasswordField.text))
        {
            system.SetSelectedGameObject(confirmPasswordField.gameObject, new BaseEventData(system));
            confirmPasswordWarning.SetActive(true);
            result = false;
        }

        if (string.IsNullOrEmpty(firstnameField.text))
        {
            system.SetSelectedGameObject(firstnameField.gameObject, new BaseEventData(system));
            firstnameWarning.SetActive(true);
            result = false;
        }

        if (string.IsNullOrEmpty(lastnameField.text))
        {
            system.SetSelectedGameObject(lastnameField.gameObject, new BaseEventData(system));
            lastnameWarning.SetActive(true);
            result = false;
        }

        if (result)
        {
            Regex regex = new Regex(@"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            if (!regex.IsMatch(emailField.text))
            {
                system.SetSelectedGameObject(emailField.gameObject, new BaseEventData(system));
                emailWarning.SetActive(true);
                result = false;
            }

            if (result)
            {
                // Reset to false so the password stage must explicitly pass.
                result = false;

                // Check password
                if (passwordField.text.Length >= 6)
                {
                    // Requires at least one letter, one digit and one of ! # $ % & ? space or
                    // double quote. For example, abc12! passes while abc123 fails for lack of a
                    // symbol; the length check above already ensures six characters.
                    Regex regex2 = new Regex(@"^.*(?=.{6,})(?=.*[a-zA-Z])(?=.*\d)(?=.*[!#$%&? ""]).*$");
                    if (regex2.IsMatch(passwordField.text))
                        result = true;
                    else
                        passwordErrorText.SetActive(true);
                }
                else
                {
                    passwordErrorText.SetActive(true);
                }

                if (result)
                {
                    if (passwordField.text != confirmPasswordField.text)
                    {
                        system.SetSelectedGameObject(confirmPasswordField.gameObject, new BaseEventData(system));
                        confirmPasswordWarning.SetActive(true);
                        result = false;
                    }
                }
                else
                {
                    // A failed password rule shows both the rule text and the field warning, and
                    // moves focus to the password field.
                    system.SetSelectedGameObject(passwordField.gameObject, new BaseEventData(system));
                    passwordWarning.SetActive(true);
                    result = false;
                }
            }
        }

        if (!result)
        {
            // Scrolls to the top when any upper-field warning is active; a last-name warning alone
            // leaves the view at the bottom.
            if (emailWarning.activeInHierarchy || passwordWarning.activeInHierarchy || confirmPasswordWarning.activeInHierarchy || firstnameWarning.activeInHierarchy)
                scroll.verticalNormalizedPosition = 1f;
            else
                scroll.verticalNormalizedPosition = 0f;
        }

        return result;
    }
}
