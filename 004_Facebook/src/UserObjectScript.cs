/*
 * Drives the menu's user panel: it shows the logged-in player's name and avatar, labels the login
 * button Login or Logout, opens the login and register panels, and shows singleplayer or
 * multiplayer stats read from PlayerDataManagerScript. Start registers the stat keys, localizes
 * scene texts, then fills the user view and singleplayer stats. OnEnable attaches handlers to the
 * DordaNixUniversalServerScript singleton for login, logout, error and abort, and OnDisable
 * detaches them. The isStatsOpen flag, copied into MenuManagerScript, blocks the login and
 * register panels while stats are shown.
 */
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using SmartLocalization;
using Reign;

public class UserObjectScript : MonoBehaviour {

	public Button loginLogoutButton;
	public GameObject loginPanel;
	public GameObject registerPanel;

	public Toggle singleplayerToggle;
	public Toggle multiplayerToggle;

	[SerializeField]
	private Image avatarImage;
    public Sprite defaultUserImage;
	[SerializeField]
	private Text playerNameText;
	public Text statsTitle;
	public Text twoPlayersGamesPlayedText;
	public Text twoPlayersGamesWonText;
	public Text fourPlayersGamesPlayedText;
	public Text fourPlayersGamesWonText;

	private enum StatsType {
		SINGLEPLAYER,
		MULTIPLAYER
	}

	private Animator _animator;

	private bool isStatsOpen = false;
	private LanguageManager languageManager;

	void Awake() {
		_animator = GetComponent<Animator> ();
	}

	void Start() {

		// These are the same eight keys RefreshStats reads, so renaming one means changing both
		// places.
		PlayerDataManagerScript.singleton.Initialize(new string[] {
			"Singleplayer2_GamesPlayed", "Singleplayer2_GamesWon", "Singleplayer4_GamesPlayed", "Singleplayer4_GamesWon", 
			"Multiplayer2_GamesPlayed", "Multiplayer2_GamesWon",  "Multiplayer4_GamesPlayed", "Multiplayer4_GamesWon"
		});

		// se ci sono errori nel caricamento delle lingue fa caricare i testi di default
		try  {
			languageManager = LanguageManager.Instance;

			SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();

			// A null result means no supported system language, and the manager keeps its current
			// language.
			if (systemLanguage != null) {
				languageManager.ChangeLanguage (systemLanguage);
			}
				
			// Each object tagged "Text" must have a TextMesh, and its current text is used as the
			// localization key; keys with no translation keep their text. A missing component
			// throws, and the catch below skips every text not yet translated.
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Text");

			foreach (GameObject go in gameObjects) {
				TextMesh textMesh = go.GetComponent<TextMesh>();
				string value = languageManager.GetTextValue(textMesh.text);
				if (value != null) textMesh.text = value;
			}

			// Each UI Text is handled like the tagged TextMeshes: its current text is the key, and
			// it is replaced only when a translation exists.
			Text[] texts = GameObject.FindObjectsOfType<Text>();

			foreach (Text text in texts) {
				
				string value = languageManager.GetTextValue(text.text);

				if (value != null) text.text = value;
			}
		}	
		catch {}
		
		// Covers a login made before this panel started, which the event handlers registered in
		// OnEnable would not report.
		if (DordaNixUniversalServerScript.singleton.isLogged) {
			playerNameText.text = DordaNixUniversalServerScript.singleton.currentUser.NomeCompleto;
			SetAvatar(DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar);
			SetLoginButton(false);
		}

		// The singleplayer branch also switches singleplayerToggle on, so the toggles match the
		// stats shown at start.
		RefreshStats(StatsType.SINGLEPLAYER);
	}

	public void OnEnable() {
		DordaNixUniversalServerScript.singleton.OnLoginCompleted += new DordaNixUniversalServerHanlder(OnLoginCompleted);
		DordaNixUniversalServerScript.singleton.OnLogoutCompleted += new DordaNixUniversalServerHanlder(OnLogoutCompleted);
		DordaNixUniversalServerScript.singleton.OnErrorOccured += new DordaNixUniversalServerHanlder(OnErrorOccured);
		DordaNixUniversalServerScript.singleton.OnLoginAborted += new DordaNixUniversalServerHanlder(OnLoginAborted);
	}

	public void OnDisable() {
		// While Common.isApplicationClosing is set, the handlers are left attached and the
		// singleton is not accessed.
		if(!Common.isApplicationClosing) {
			// Removing with a new delegate instance works because delegates compare equal by
			// target and method.
			DordaNixUniversalServerScript.singleton.OnLoginCompleted -= new DordaNixUniversalServerHanlder(OnLoginCompleted);
			DordaNixUniversalServerScript.singleton.OnLogoutCompleted -= new DordaNixUniversalServerHanlder(OnLogoutCompleted);
			DordaNixUniversalServerScript.singleton.OnErrorOccured -= new DordaNixUniversalServerHanlder(OnErrorOccured);
			DordaNixUniversalServerScript.singleton.OnLoginAborted -= new DordaNixUniversalServerHanlder(OnLoginAborted);
		}
	}

	public void LoginLogoutButton() {

		SoundsManagerScript.singleton.PlaySound("click", 0f);

		// Logging out needs no panel; the label and avatar are reset when OnLogoutCompleted fires.
		if (DordaNixUniversalServerScript.singleton.isLogged) {
			DordaNixUniversalServerScript.singleton.Logout();
		} 
		else {
			OpenLoginPanel();
		}
	}

    public void RegisterButton() {

		// While stats are open the press is ignored entirely, click sound included.
		if (!isStatsOpen) {

			SoundsManagerScript.singleton.PlaySound("click", 0f);

			registerPanel.SetActive(true);
			registerPanel.GetComponent<Animator>().Play("Base Layer.loginPanel_enter");
		}
    }

	public void OpenCloseStatsButton() {

		SoundsManagerScript.singleton.PlaySound("click", 0f);

		if (isStatsOpen) {
			_animator.SetTrigger("closeStats");
		}
		else {
			_animator.SetTrigger("openStats");
		}

		// The flag flips after the trigger is chosen, so each press alternates the openStats and
		// closeStats triggers.
		isStatsOpen = !isStatsOpen;
		MenuManagerScript.singleton.isStatsOpen = isStatsOpen;
	}

    public void SingleplayerToggle(bool value) {

		SoundsManagerScript.singleton.PlaySound("click", 0f);

		// The value argument is unused; the state is read from the toggles, and setting the other
		// toggle to the opposite keeps exactly one of the two on.
		multiplayerToggle.isOn = !singleplayerToggle.isOn;

		if (singleplayerToggle.isOn) {
			RefreshStats(StatsType.SINGLEPLAYER);
		}
	}

	public void MultiplayerToggle(bool value) {

		singleplayerToggle.isOn = !multiplayerToggle.isOn;

		if (multiplayerToggle.isOn) {
			RefreshStats(StatsType.MULTIPLAYER);
		}
	}

	public void SetAvatar() {

		if (DordaNixUniversalServerScript.singleton.isLogged) {
			// Only logged-in users can pick an image, from the Pictures folder with png, jpg or
			// jpeg extensions; the result is handed to imageLoadedCallback.
			StreamManager.LoadFileDialog(FolderLocations.Pictures, 128, 128, new string[] {".png", ".jpg", ".jpeg"}, imageLoadedCallback);
		}
	}

	/// <summary>
	/// Any server error closes both panels and puts the button back to Login.
	/// </summary>
	private void OnErrorOccured(object error) {

		print("[LoginManagerScript] error: " + error.ToString());

		loginPanel.GetComponent<LoginManagerScript>().ClosePanel();
		registerPanel.GetComponent<RegisterManagerScript>().ClosePanel();
		
		SetLoginButton(true);
	}

	private void OnLoginCompleted(object result) {

		// Expects result to be a Giocatore; any other type gives null here, and reading
		// NomeCompleto below then throws.
		Giocatore player = result as Giocatore;

		loginPanel.GetComponent<LoginManagerScript>().ClosePanel();
		registerPanel.GetComponent<RegisterManagerScript>().ClosePanel();

		print("OnLoginCompleted");

		playerNameText.text = player.NomeCompleto;

		SetAvatar(player.StandardAvatar);

		SetLoginButton(false);
	}
	
	private void OnLogoutCompleted(object result) {

		print("OnLogoutCompleted");

		// Logout restores the anonymous look: fixed name, default image and the Login label.
		playerNameText.text = "Anonymous";
		avatarImage.sprite = defaultUserImage;

		SetLoginButton(true);
	}

	private void OnLoginAborted(object result) {

		print("OnLoginAborted");

		// An aborted login closes only the login panel; the register panel and button label are
		// left as they are.
		loginPanel.GetComponent<LoginManagerScript>().ClosePanel();
	}

	private void SetAvatar(Sprite avatar) {

		// A null avatar falls back to defaultUserImage, so the image never shows an empty sprite.
		if (avatar != null) {
			avatarImage.sprite = avatar;
		}
		else {
			avatarImage.sprite = defaultUserImage;
		}
	}

	private void SetLoginButton(bool enableLogin) {

		// The label lives on a child named "Text"; true shows "Login", false shows "Logout".
		loginLogoutButton.transform.FindChild("Text").GetComponent<Text>().text = enableLogin ? "Login" : "Logout";
	}

	private void OpenLoginPanel() {

		// Blocked while stats are open, like RegisterButton.
		if (!isStatsOpen) {
			SoundsManagerScript.singleton.PlaySound("click", 0f);
			
			loginPanel.SetActive(true);
			loginPanel.GetComponent<Animator>().SetTrigger("enter");
		}
	}

	private void RefreshStats(StatsType type) {

		switch (type) {
		case StatsType.SINGLEPLAYER:
			
			// Each localized string below is a format pattern whose first placeholder takes the
			// stored count; the multiplayer branch leaves the toggles untouched.
			singleplayerToggle.isOn = true;

			statsTitle.text = languageManager.GetTextValue("Text.SinglePlayer");

			twoPlayersGamesPlayedText.text = string.Format(languageManager.GetTextValue("Text.GamesPlayed"), 
				PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesPlayed"));
			twoPlayersGamesWonText.text = string.Format(languageManager.GetTextValue("Text.GamesWon"), 
				PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesWon"));

			fourPlayersGamesPlayedText.text = string.Format(languageManager.GetTextValue("Text.GamesPlayed"), 
				PlayerDataManagerScript.singleton.GetValue("Singleplayer4_GamesPlayed"));
			fourPlayersGamesWonText.text = string.Format(languageManager.GetTextValue("Text.GamesWon"), 
				PlayerDataManagerScript.singleton.GetValue("Singleplayer4_GamesWon"));

			break;

		case StatsType.MULTIPLAYER:

			statsTitle.text = languageManager.GetTextValue("Text.MultiPlayer");

			twoPlayersGamesPlayedText.text = string.Format(languageManager.GetTextValue("Text.GamesPlayed"), 
				PlayerDataManagerScript.singleton.GetValue("Multiplayer2_GamesPlayed"));
			twoPlayersGamesWonText.text = string.Format(languageManager.GetTextValue("Text.GamesWon"), 
				PlayerDataManagerScript.singleton.GetValue("Multiplayer2_GamesWon"));

			fourPlayersGamesPlayedText.text = string.Format(languageManager.GetTextValue("Text.GamesPlayed"), 
				PlayerDataManagerScript.singleton.GetValue("Multiplayer4_GamesPlayed"));
			fourPlayersGamesWonText.text = string.Format(languageManager.GetTextValue("Text.GamesWon"), 
				PlayerDataManagerScript.singleton.GetValue("Multiplayer4_GamesWon"));

			break;
		}
	}

	private void imageLoadedCallback(Stream stream, bool succeeded) {

		// On failure the stream is disposed here because the return skips the finally block below.
		if (!succeeded) {

			if (stream != null) {
				stream.Dispose();
			}

			return;
		}

		try  {

			// Read may return fewer bytes than asked, so the loop repeats until the buffer is full
			// or Read returns zero; a 5000-byte file might arrive as 4096 then 904.
			byte[] data = new byte[stream.Length];

			int offset = 0, read;
			while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
				offset += read;

			// The 1×1 size is a placeholder; LoadImage resizes the texture to the decoded image.
			Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);

			texture.LoadImage(data);
			texture.Apply();

			// The rect covers the whole texture and the pivot is its centre.
			DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar = Sprite.Create(texture, 
			                    new Rect(0f,0f,texture.width,texture.height), new Vector2(0.5f, 0.5f));

			// set avatar locally
			SetAvatar(DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar);

			// set avatar remotely
			if (DordaNixUniversalServerScript.singleton.loginType == TipoLogin.DORDANIX) {
				// Only DORDANIX logins upload the avatar. With a FACEBOOK login it is set locally
				// only.
				DordaNixUniversalServerScript.singleton.PostAvatar(avatarImage.sprite);
			}
		}
		catch (Exception e) {
			// Any decode or upload exception is shown in a message box rather than propagated to
			// the picker.
			MessageBoxManager.Show("Error", e.Message);
		}
		finally {

			// The finally block disposes the stream after both success and a caught exception.
			if (stream != null) {
				stream.Dispose();
			}
		}
	}
}
