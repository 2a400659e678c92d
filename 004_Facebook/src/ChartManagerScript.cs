/*
 * A leaderboard screen: it requests one of three games' rankings from a server singleton and
 * builds a row for each entry, adding a separator where positions skip. Start fades in, then loads
 * the first game's chart, and localizes every Text in the scene by using its content as a key. The
 * three game buttons map to ids 1 to 3 and disable the button for the chart shown; Escape returns
 * to the menu. Server events are attached only while the screen is enabled.
 */
using UnityEngine.UI;
using UnityEngine;
using CardGames.AI.FunnyScopa;
using SmartLocalization;

public class ChartManagerScript : MonoBehaviour 
{
	public GameObject chartPanel;
	public GameObject chartItem;
	public GameObject listSeparator;
	public GameObject progressRing;
	public GameObject scrollbar;

	public Button scopaClassicaButton;
	public Button scopaAssoButton;
	public Button scoponeScientificoButton;

	private LanguageManager languageManager;
	/// <summary>
	/// Game id of the last chart requested; replies for any other id are ignored.
	/// </summary>
	private int requestedGiocoId;

	#region Life Cycle

	void Start()
	{
		scrollbar.SetActive(false);

		// The fade-in ends by loading the first game's chart, which also plays the click sound.
		CameraFade.StartAlphaFade(Common.fadeColor, true, 1, 0.5f, ()=>{
			ScopaClassicaButton();
		});

		// Each scene Text's content is a localization key, and a key with no value leaves the text
		// as it is. Any exception ends this step quietly, and the texts not yet reached stay
		// unchanged.
		try
		{
			languageManager = LanguageManager.Instance;
			
			var systemLanguage = languageManager.GetSupportedSystemLanguage();
			if(systemLanguage != null)
			{
				languageManager.ChangeLanguage(systemLanguage);
			}
			
			Text[] textFields = GameObject.FindObjectsOfType<Text>();
			
			for(int i=0;i<textFields.Length;i++)
			{
				var value = languageManager.GetTextValue(textFields[i].text);
				if(value != null)
				{
					textFields[i].text = value;
				}
			}
		}
		catch
		{
		}
	}

	void Update()
	{
		CheckBackButton();
	}

	#endregion

	#region Public Methods

	public void HomeButton()
	{		
		SoundsManagerScript.singleton.PlaySound("click", 0);		

		// Fades out, then loads the menu scene.
		CameraFade.StartAlphaFade(Common.fadeColor, false, 1, 0, ()=>{
			Application.LoadLevel("MenuScene");
		});
	}

	public void ScopaClassicaButton()
	{
		SoundsManagerScript.singleton.PlaySound("click", 0);

		LoadCharts(1);
	}

	public void ScopaAssoButton()
	{
		SoundsManagerScript.singleton.PlaySound("click", 0);

		LoadCharts(2);
	}

	public void ScoponeScientificoButton()
	{
		SoundsManagerScript.singleton.PlaySound("click", 0);

		LoadCharts(3);
	}

	#endregion

	#region Events
	public void OnEnable()
	{
		// Attached on enable and detached on disable, so a disabled screen gets no chart or error
		// calls.
		DordaNixUniversalServerScript.singleton.OnChartReceived += OnChartReceived;
		DordaNixUniversalServerScript.singleton.OnErrorOccured += OnErrorOccured;
	}

	public void OnDisable()
	{
		DordaNixUniversalServerScript.singleton.OnChartReceived -= OnChartReceived;
		DordaNixUniversalServerScript.singleton.OnErrorOccured -= OnErrorOccured;
	}
	#endregion
	
	void OnErrorOccured(object result)
	{
		progressRing.SetActive(false);
		print("Charts - Error: " + result.ToString());
	}

	void OnChartReceived(object result)
	{
		// The cast gives null for any other result type, and the check then throws.
		var classifica = result as Classifica;
		// A late answer for a chart that is no longer shown is dropped.
		if (classifica.GiocoId != requestedGiocoId)
			return;
		
		// Zero marks the first row. A separator goes before any row whose position does not follow
		// the previous one; for example, positions 1, 2, 3, then 10 get a separator before 10.
		var lastPosition = 0;
		foreach (var giocatoreClassifica in classifica.Elementi)
		{
			if(lastPosition > 0)
			{
				if(giocatoreClassifica.Posizione != (lastPosition + 1))
				{
					var separator = Instantiate(listSeparator) as GameObject;
					separator.transform.SetParent(chartPanel.transform);
					separator.transform.localScale = Vector3.one;
				}
			}

			var charItem = Instantiate(chartItem) as GameObject;
			var item = charItem.GetComponent<ChartItemScript>();
			// Played and won counts are formatted through localized templates.
			item.SetItem(
				giocatoreClassifica.Posizione, 
				giocatoreClassifica.NomeGiocatore, 
				giocatoreClassifica.Punti, 
				string.Format(languageManager.GetTextValue("Text.GamesPlayed"), giocatoreClassifica.PartiteGiocate),
				string.Format(languageManager.GetTextValue("Text.GamesWon"), giocatoreClassifica.PartiteVinte));
			charItem.transform.SetParent(chartPanel.transform);		
			// The scale is reset to one after parenting under the panel.
			charItem.transform.localScale = Vector3.one;

			lastPosition = giocatoreClassifica.Posizione;
		}
		
		progressRing.SetActive(false);
	}

	/// <summary>
	/// The id is stored before the request so that replies for an earlier choice are dropped, and
	/// old rows are cleared first. The shown game's button is disabled and the other two enabled;
	/// ids other than 1 to 3 leave the buttons unchanged.
	/// </summary>
	void LoadCharts(int giocoId)
	{
		progressRing.SetActive(true);
		requestedGiocoId = giocoId;
		ClearCharts();
		UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.GetClassifica(giocoId, 0);

		switch(giocoId)
		{
		case 1:
			scopaClassicaButton.interactable = false;
			scopaAssoButton.interactable = true;
			scoponeScientificoButton.interactable = true;
			break;
		case 2:
			scopaClassicaButton.interactable = true;
			scopaAssoButton.interactable = false;
			scoponeScientificoButton.interactable = true;
			break;
		case 3:
			scopaClassicaButton.interactable = true;
			scopaAssoButton.interactable = true;
			scoponeScientificoButton.interactable = false;
			break;
		}
	}

	void ClearCharts()
	{
		// Only objects tagged ListItem are removed.
		var gameObjects = GameObject.FindGameObjectsWithTag("ListItem");
		
		foreach (GameObject gameObj in gameObjects) {
			Destroy(gameObj);
		}
	}

	void CheckBackButton()
	{
		// Escape acts as the Home button.
		if(Input.GetKeyDown(KeyCode.Escape))
			HomeButton();
	}
}
