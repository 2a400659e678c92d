/*
 * Client for a card-game backend's HTTP API, kept as a persistent singleton. Public methods check
 * for an access token (the game calls also accept the game manager's TEST flag), then start a
 * coroutine. Each coroutine sends a WWW request, waits frame by frame until it finishes, parses
 * the JSON reply with MiniJSON and reports the result through events. Authenticated requests read
 * the shared static token, which password login or a Facebook token exchange fills in. Join, move,
 * shuffle and leave calls share the current room, table and match-state fields. Polling repeats a
 * status or move fetch on a timer until StopPolling, which, like CancelLogin, stops every
 * coroutine on this object.
 */
using CardGames.AI.Common;
using MiniJSON;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DordaNixUniversalServerScript : UnitySingletonPersistent<DordaNixUniversalServerScript>
{
	private const string STAGING_API = "http://localhost:57103/";

	private const string PRODUCTION_API = "https://cardbackend.example/";

	/// <summary>
	/// Static, so every coroutine reads the same credentials. Because it is a struct stored in a
	/// field, token.Clear() and field assignments change the stored value in place. Until a login
	/// fills access_token it holds default values, so IsValidToken is false.
	/// </summary>
	private static DordanixAccessToken token;

	/// <summary>
	/// Sent as the game id to the rooms endpoint and to external-token registration.
	/// </summary>
	public int AppId;

	/// <summary>
	/// Every request path is appended directly to this base, e.g. base + "api/stanze/" + AppId, so
	/// it must end with a slash.
	/// </summary>
	private string apiUrl = "https://cardbackend.example/";

	/// <summary>
	/// Seconds Polling waits before each fetch; the fetch's own duration comes on top, so one cycle
	/// lasts at least this long.
	/// </summary>
	public float pollingInterval = 3f;

	/// <summary>
	/// Sequence number requested when CurrentPollingApi is MOSSA; nothing in this class writes it,
	/// so callers set it before or between polls.
	/// </summary>
	public int mossaCorrente;

	/// <summary>
	/// POST keeps retrying while i &lt;= attemptsNumber, so with 3 a failing request is sent up to
	/// 4 times.
	/// </summary>
	public int attemptsNumber = 3;

	/// <summary>
	/// Seconds waited after each failed POST attempt, the last one included.
	/// </summary>
	public float attemptsDelay = 2f;

	private string _lastError;

	private Giocatore _currentUser;

	private int _stanzaCorrente;

	private string _tavoloCorrente;

	/// <summary>
	/// Used only to detect the CREATA to IN_CORSO transition. The join call sets it to CREATA;
	/// entering a room or leaving a match clears it.
	/// </summary>
	private string _statoPartitaCorrente;

	/// <summary>
	/// Each event takes one payload: login passes the Giocatore, rooms a List&lt;Stanza&gt;,
	/// matches a List&lt;Partita&gt;, join the table id string, state and start a Partita, moves a
	/// Mossa, charts a Classifica, errors the message text; the rest pass null.
	/// </summary>
	public event DordaNixUniversalServerHanlder OnLoginCompleted;

	public event DordaNixUniversalServerHanlder OnLoginAborted;

	public event DordaNixUniversalServerHanlder OnLogoutCompleted;

	public event DordaNixUniversalServerHanlder OnRegisterCompleted;

	public event DordaNixUniversalServerHanlder OnAvatarUpdated;

	public event DordaNixUniversalServerHanlder OnStanzeReceived;

	public event DordaNixUniversalServerHanlder OnPartiteReceived;

	public event DordaNixUniversalServerHanlder OnJoinPartita;

	public event DordaNixUniversalServerHanlder OnPartitaStarted;

	public event DordaNixUniversalServerHanlder OnStatoPartitaReceived;

	public event DordaNixUniversalServerHanlder OnMossaReceived;

	public event DordaNixUniversalServerHanlder OnErrorOccured;

	public event DordaNixUniversalServerHanlder OnChartReceived;

	/// <summary>
	/// Read on every polling cycle, so changing it switches what the next poll fetches without
	/// restarting the chain.
	/// </summary>
	public DordaNixApiType CurrentPollingApi
	{
		get;
		set;
	}

	public int StanzaCorrente => _stanzaCorrente;

	public string TavoloCorrente => _tavoloCorrente;

	public string lastError
	{
		get
		{
			return _lastError;
		}
		private set
		{
			_lastError = value;
		}
	}

	public Giocatore currentUser
	{
		get
		{
			return _currentUser;
		}
		private set
		{
			_currentUser = value;
		}
	}

	public TipoLogin loginType
	{
		get;
		set;
	}

	/// <summary>
	/// Needs both a user object and a non-empty access token. Facebook startup stores a token
	/// before currentUser exists, so a token alone is not enough.
	/// </summary>
	public bool isLogged => _currentUser != null && token.IsValidToken;

	/// <summary>
	/// Facebook setup runs 2 seconds later through a name-based Invoke. The Facebook login and
	/// error handlers are attached only when it runs.
	/// </summary>
	private void Start()
	{
		Invoke("InitializeFacebook", 2f);
	}

	/// <summary>
	/// Facebook errors get an "FB Error: " prefix and go through the same error event as backend
	/// failures.
	/// </summary>
	private void OnFacebookError(string data)
	{
		lastError = "FB Error: " + data;
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	/// <summary>
	/// Only an exact empty string counts as success; null or any text is reported as an error. On
	/// success the Facebook access token is exchanged for a backend token, with the language fixed
	/// to it-IT.
	/// </summary>
	private void OnFacebookLoginComplete(string error)
	{
		if (error == string.Empty)
		{
			StartCoroutine(RegisterExternalToken(AppId, FacebookHandler.singleton.facebookUser.email, FacebookHandler.singleton.AccessToken, FacebookHandler.singleton.facebookUser.firstName, FacebookHandler.singleton.facebookUser.lastName, "it-IT", "Facebook"));
		}
		else
		{
			lastError = error;
			if (this.OnErrorOccured != null)
			{
				this.OnErrorOccured(lastError);
			}
		}
	}

	private void OnFacebookInitialized(string data)
	{
	}

	/// <summary>
	/// Password login runs DordanixLogin. Any other type goes through Facebook, first logging out a
	/// live Facebook session so the login starts signed out. The result arrives later in
	/// OnFacebookLoginComplete.
	/// </summary>
	public void Login(TipoLogin tipo, string userName = null, string password = null, Sprite avatar = null)
	{
		loginType = tipo;
		if (loginType == TipoLogin.DORDANIX)
		{
			StartCoroutine(DordanixLogin(userName, password, avatar));
		}
		else
		{
			if (FacebookHandler.singleton.IsInitialized && FacebookHandler.singleton.IsLogged)
			{
				FacebookHandler.singleton.Logout();
			}
			FacebookHandler.singleton.Login();
		}
	}

	/// <summary>
	/// Facebook logout is local only: token and user are cleared and OnLogoutCompleted fires at
	/// once. Password sessions call the server first.
	/// </summary>
	public void Logout()
	{
		if (loginType == TipoLogin.FACEBOOK)
		{
			if (FacebookHandler.singleton.IsInitialized && FacebookHandler.singleton.IsLogged)
			{
				FacebookHandler.singleton.Logout();
			}
			token.Clear();
			currentUser = null;
			if (this.OnLogoutCompleted != null)
			{
				this.OnLogoutCompleted(null);
			}
		}
		else
		{
			StartCoroutine(LogoutCoroutine());
		}
	}

	/// <summary>
	/// Registration needs no token; on success it continues into a password login with the same
	/// credentials.
	/// </summary>
	public void Register(string email, string password, string confirmPassword, string firstName, string lastName, string language, Sprite avatar)
	{
		StartCoroutine(RegisterCoroutine(email, password, confirmPassword, firstName, lastName, language, avatar));
	}

	/// <summary>
	/// Needs a real token; unlike the game calls, the TEST flag does not bypass this check.
	/// </summary>
	public void GetDatiUtente()
	{
		if (token.IsValidToken)
		{
			StartCoroutine(GetDatiUtenteCoroutine());
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	/// <summary>
	/// StopAllCoroutines halts every request and the polling chain on this object, not just the
	/// login.
	/// </summary>
	public void CancelLogin()
	{
		StopAllCoroutines();
		if (this.OnLoginAborted != null)
		{
			this.OnLoginAborted(null);
		}
	}

	/// <summary>
	/// Sends the current token without checking that one exists.
	/// </summary>
	public void PostAvatar(Sprite avatar)
	{
		StartCoroutine(PostAvatarCoroutine(avatar));
	}

	/// <summary>
	/// Stopping first keeps a single Polling chain alive, but it also ends any other request in
	/// flight.
	/// </summary>
	public void StartPolling(DordaNixApiType apiType)
	{
		StopPolling();
		CurrentPollingApi = apiType;
		StartCoroutine(Polling());
	}

	public void StopPolling()
	{
		StopAllCoroutines();
	}

	public void GetStanze()
	{
		// The TEST flag lets the request go out even without a token; the same guard is repeated
		// in every game call below.
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(GetStanzeCoroutine());
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	public void GetPartite(int idStanza)
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(GetPartiteCoroutine(idStanza));
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	public void PostCreaJoinPartita(int stanzaId, string idTavolo)
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(PostCreaJoinPartitaCoroutine(stanzaId, idTavolo));
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	/// <summary>
	/// Local only: no request is sent. Clearing the table and state means the next join starts
	/// fresh, and the start event can fire again.
	/// </summary>
	public void EntraInStanza(int stanzaId)
	{
		_stanzaCorrente = stanzaId;
		_tavoloCorrente = null;
		_statoPartitaCorrente = null;
	}

	public void PostMossa(Mossa mossa, bool turnoCompletato)
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(PostMossaCoroutine(mossa, turnoCompletato));
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	public void PostRimescola()
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(PostRimescolaCoroutine());
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	public void PostAbbandonaPartita()
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(PostAbbandonaPartitaCoroutine());
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	/// <summary>
	/// Unlike the other public calls this is an iterator, so the caller must run it with
	/// StartCoroutine or yield it; calling it alone sends nothing. It posts a completed turn whose
	/// action is "PartitaFinita|" followed by the winners' ids.
	/// </summary>
	public IEnumerator PostFinePartita(string winnersId)
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", token.FullAccessToken);
			WWWForm form = new WWWForm();
			form.AddField("IdTavolo", _tavoloCorrente);
			form.AddField("Azione", "PartitaFinita|" + winnersId);
			form.AddField("TurnoCompletato", "true");
			yield return StartCoroutine(POST($"{apiUrl}api/{"partite/partita"}/{"mossa"}", form, headers));
		}
		else
		{
			lastError = "NOT LOGGED!!";
			if (this.OnErrorOccured != null)
			{
				this.OnErrorOccured(lastError);
			}
		}
		yield return null;
	}

	public void GetClassifica(int giocoId, int pagina)
	{
		if (token.IsValidToken || GameManagerScript.singleton.TEST)
		{
			StartCoroutine(GetClassificaCoroutine(giocoId, pagina));
			return;
		}
		lastError = "NOT LOGGED!!";
		if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetStanzeCoroutine()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		// With no post data WWW sends a GET. The reply must be a JSON array of objects with id,
		// nome and numeroPartite.
		WWW web = new WWW($"{apiUrl}api/{"stanze"}/{AppId}", null, headers);
		// Yielding one frame at a time lets the game keep running until the request completes.
		do
		{
			yield return null;
		}
		while (!web.isDone);
		// A null or empty error means success; any other text is kept in lastError and sent to
		// OnErrorOccured.
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			List<Stanza> stanze = new List<Stanza>();
			// A missing key, a non-object element or an unparsable number throws here, which ends
			// the coroutine without raising either event.
			foreach (Dictionary<string, object> item in Json.Deserialize(web.text) as List<object>)
			{
				stanze.Add(new Stanza
				{
					Id = int.Parse(item["id"].ToString()),
					Nome = item["nome"].ToString(),
					NumeroPartite = int.Parse(item["numeroPartite"].ToString())
				});
			}
			if (this.OnStanzeReceived != null)
			{
				this.OnStanzeReceived(stanze);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetPartiteCoroutine(int idStanza)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWW web = new WWW($"{apiUrl}api/{"partite"}/{idStanza}", null, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			List<Partita> partite = new List<Partita>();
			foreach (Dictionary<string, object> item in Json.Deserialize(web.text) as List<object>)
			{
				// A JSON null start date leaves DataInizio null instead of failing to parse.
				DateTime? dataInizio = null;
				if (item["dataInizio"] != null)
				{
					dataInizio = DateTime.Parse(item["dataInizio"].ToString());
				}
				partite.Add(new Partita
				{
					DataInizio = dataInizio,
					NumeroGiocatori = int.Parse(item["numeroGiocatori"].ToString()),
					NumeroGiocatoriAttivi = int.Parse(item["numeroGiocatoriAttivi"].ToString()),
					IdTavolo = item["idTavolo"].ToString(),
					Stato = item["stato"].ToString()
				});
			}
			if (this.OnPartiteReceived != null)
			{
				this.OnPartiteReceived(partite);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetStatoPartitaCoroutine(string idTavolo)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWW web = new WWW($"{apiUrl}api/{"partite/partita"}/{idTavolo}", null, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			List<object> obj = dito["giocatori"] as List<object>;
			List<Giocatore> giocatori = new List<Giocatore>();
			foreach (Dictionary<string, object> item in obj)
			{
				Giocatore giocatore = new Giocatore
				{
					Id = int.Parse(item["id"].ToString()),
					NomeUtente = item["nomeUtente"].ToString(),
					NomeCompleto = item["nomeCompleto"].ToString(),
					Posizione = item["posizione"].ToString(),
					DiTurno = bool.Parse(item["diTurno"].ToString()),
					Attivo = bool.Parse(item["attivo"].ToString())
				};
				// Each player's avatar download is awaited in turn, so a table of four players
				// costs four extra requests before the state event fires. A failed download leaves
				// that avatar unset and raises no error.
				yield return StartCoroutine(GetAvatarCoroutine(giocatore));
				giocatori.Add(giocatore);
			}
			DateTime? dataInizio = null;
			DateTime? dataUltimaMossa = null;
			if (dito["dataInizio"] != null)
			{
				dataInizio = DateTime.Parse(dito["dataInizio"].ToString());
			}
			if (dito["dataUltimaMossa"] != null)
			{
				dataUltimaMossa = DateTime.Parse(dito["dataUltimaMossa"].ToString());
			}
			Partita partita = new Partita
			{
				DataInizio = dataInizio,
				DataUltimaMossa = dataUltimaMossa,
				Stato = dito["stato"].ToString(),
				CreatoreId = int.Parse(dito["creatoreId"].ToString()),
				PosizioneIniziale = dito["posizioneIniziale"].ToString(),
				IdTavolo = dito["idTavolo"].ToString(),
				NumeroGiocatori = int.Parse(dito["numeroGiocatori"].ToString()),
				NumeroGiocatoriAttivi = int.Parse(dito["numeroGiocatoriAttivi"].ToString()),
				Giocatori = giocatori
			};
			if (this.OnStatoPartitaReceived != null)
			{
				this.OnStatoPartitaReceived(partita);
			}
			// Start is reported only on a change from CREATA, set by the join call, to IN_CORSO.
			// Writing the new state here stops it firing again on later polls. After EntraInStanza
			// or leaving, the field is null and no start fires.
			if (partita.Stato == StatiPartita.IN_CORSO.ToString() && !string.IsNullOrEmpty(_statoPartitaCorrente) && _statoPartitaCorrente == StatiPartita.CREATA.ToString())
			{
				_statoPartitaCorrente = partita.Stato;
				if (this.OnPartitaStarted != null)
				{
					this.OnPartitaStarted(partita);
				}
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetMossaCoroutine(string idTavolo, int sequenza)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWW web = new WWW($"{apiUrl}api/{"partite/partita"}/{idTavolo}/{"mossa"}/{sequenza}", null, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			// The azione field is itself a JSON string, so it is parsed a second time into a list
			// of action objects.
			List<object> obj = Json.Deserialize(dito["azione"].ToString()) as List<object>;
			List<Dictionary<string, object>> azioni = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> item in obj)
			{
				azioni.Add(item);
			}
			Mossa mossa = new Mossa
			{
				GiocatoreId = int.Parse(dito["giocatoreId"].ToString()),
				Sequenza = int.Parse(dito["sequenza"].ToString()),
				Azioni = azioni.ToArray(),
				GiocatoreDiTurnoId = int.Parse(dito["giocatoreDiTurno"].ToString())
			};
			if (this.OnMossaReceived != null)
			{
				this.OnMossaReceived(mossa);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator PostCreaJoinPartitaCoroutine(int stanzaId, string idTavolo)
	{
		// Set before the request so that the first polled IN_CORSO state can be recognised as the
		// start.
		_statoPartitaCorrente = StatiPartita.CREATA.ToString();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWWForm form = new WWWForm();
		form.AddField("StanzaId", stanzaId);
		// The table id is sent only when given; either way the reply's idTavolo becomes the
		// current table.
		if (!string.IsNullOrEmpty(idTavolo))
		{
			form.AddField("IdTavolo", idTavolo);
		}
		WWW web = new WWW($"{apiUrl}api/{"partite"}", form.data, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			_tavoloCorrente = dito["idTavolo"].ToString();
		}
		else
		{
			// On failure the current table is cleared, so later calls that read it see null.
			_tavoloCorrente = null;
		}
		if (string.IsNullOrEmpty(lastError))
		{
			if (this.OnJoinPartita != null)
			{
				this.OnJoinPartita(_tavoloCorrente);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator PostMossaCoroutine(Mossa mossa, bool turnoCompletato)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWWForm form = new WWWForm();
		form.AddField("IdTavolo", _tavoloCorrente);
		// Only the actions are posted, serialized as a JSON array; the other Mossa fields are not
		// sent.
		form.AddField("Azione", Json.Serialize(mossa.Azioni));
		form.AddField("TurnoCompletato", turnoCompletato ? "true" : "false");
		yield return StartCoroutine(POST($"{apiUrl}api/{"partite/partita"}/{"mossa"}", form, headers));
	}

	private IEnumerator PostRimescolaCoroutine()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWWForm form = new WWWForm();
		form.AddField("IdTavolo", _tavoloCorrente);
		// CarteRimaste is always sent as an empty JSON array, "[]".
		form.AddField("CarteRimaste", Json.Serialize(new int[0]));
		yield return StartCoroutine(POST($"{apiUrl}api/{"partite/partita"}/{"rimescola"}", form, headers));
	}

	private IEnumerator PostAbbandonaPartitaCoroutine()
	{
		// The server is told only when a table is set. The local table and state are cleared in
		// every case, even if the POST failed.
		if (!string.IsNullOrEmpty(_tavoloCorrente))
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", token.FullAccessToken);
			WWWForm form = new WWWForm();
			form.AddField("IdTavolo", _tavoloCorrente);
			yield return StartCoroutine(POST($"{apiUrl}api/{"partite/partita"}/{"abbandona"}", form, headers));
		}
		_tavoloCorrente = null;
		_statoPartitaCorrente = null;
	}

	/// <summary>
	/// Same request as the public PostFinePartita, without its token check.
	/// </summary>
	private IEnumerator PostFinePartitaCoroutine(string winnersId)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWWForm form = new WWWForm();
		form.AddField("IdTavolo", _tavoloCorrente);
		form.AddField("Azione", "PartitaFinita|" + winnersId);
		form.AddField("TurnoCompletato", "true");
		yield return StartCoroutine(POST($"{apiUrl}api/{"partite/partita"}/{"mossa"}", form, headers));
	}

	private IEnumerator GetClassificaCoroutine(int giocoId, int pagina)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		// Pages are addressed by number in the path. Each entry's points and game counts are
		// parsed as long.
		WWW web = new WWW($"{apiUrl}api/{"classifiche"}/{giocoId}/{pagina}", null, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			List<object> dito = Json.Deserialize(web.text) as List<object>;
			Classifica elementi = new Classifica(giocoId);
			foreach (Dictionary<string, object> item in dito)
			{
				elementi.Elementi.Add(new GiocatoreClassifica
				{
					GiocatoreId = int.Parse(item["giocatoreId"].ToString()),
					NomeGiocatore = item["nomeGiocatore"].ToString(),
					Posizione = int.Parse(item["posizione"].ToString()),
					Punti = long.Parse(item["punti"].ToString()),
					PartiteGiocate = long.Parse(item["partiteGiocate"].ToString()),
					PartiteVinte = long.Parse(item["partiteVinte"].ToString())
				});
			}
			if (this.OnChartReceived != null)
			{
				this.OnChartReceived(elementi);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator DordanixLogin(string userName, string password, Sprite avatar = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("grant_type", "password");
		form.AddField("userName", userName);
		form.AddField("password", password);
		// OAuth-style password grant posted to the token endpoint, with no Authorization header.
		WWW web = new WWW($"{apiUrl}token", form);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			// Clearing first drops any earlier session's fields before the new values are stored.
			token.Clear();
			token.access_token = dito["access_token"].ToString();
			token.token_type = dito["token_type"].ToString();
			token.expires_in = int.Parse(dito["expires_in"].ToString());
			token.userName = dito["userName"].ToString();
			token._issued = dito[".issued"].ToString();
			token._expires = dito[".expires"].ToString();
			// The avatar upload starts without waiting and runs alongside the user-info fetch.
			// Passing the avatar on lets that fetch skip downloading it.
			if ((UnityEngine.Object)avatar != (UnityEngine.Object)null)
			{
				StartCoroutine(PostAvatarCoroutine(avatar));
			}
			yield return StartCoroutine(GetDatiUtenteCoroutine(avatar));
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator RegisterExternalToken(int giocoId, string email, string externalToken, string nome, string cognome, string lingua, string provider)
	{
		WWWForm form = new WWWForm();
		form.AddField("GiocoId", giocoId);
		form.AddField("Email", email);
		form.AddField("Token", externalToken);
		form.AddField("Nome", nome);
		form.AddField("Cognome", cognome);
		form.AddField("Lingua", lingua);
		form.AddField("Provider", provider);
		WWW web = new WWW($"{apiUrl}api/{"account"}/{"RegisterExternalToken"}", form);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			// Only the type and access token are stored; expiry and the other fields keep their
			// earlier values.
			token.token_type = dito["token_type"].ToString();
			token.access_token = dito["access_token"].ToString();
			// The user is built from this reply and the Facebook profile, not from UserInfo. The
			// profile texture becomes the avatar and is uploaded in the background.
			currentUser = new Giocatore
			{
				NomeUtente = dito["userName"].ToString(),
				Id = int.Parse(dito["id"].ToString()),
				NomeCompleto = FacebookHandler.singleton.facebookUser.userName,
				LinguaId = "it-IT",
				StandardAvatar = Sprite.Create(FacebookHandler.singleton.facebookUser.texture, new Rect(0f, 0f, FacebookHandler.singleton.facebookUser.texture.width, FacebookHandler.singleton.facebookUser.texture.height), new Vector2(0.5f, 0.5f))
			};
			if ((UnityEngine.Object)currentUser.StandardAvatar != (UnityEngine.Object)null)
			{
				StartCoroutine(PostAvatarCoroutine(currentUser.StandardAvatar));
			}
			if (this.OnLoginCompleted != null)
			{
				this.OnLoginCompleted(currentUser);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator LogoutCoroutine()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWWForm form = new WWWForm();
		// A dummy field gives the request a body, and WWW sends a POST when post data is supplied.
		form.AddField("x", 0);
		WWW web = new WWW($"{apiUrl}api/{"account"}/{"Logout"}", form.data, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		// Local session data is dropped whatever the server answered, so a failed logout still
		// leaves the client logged out.
		token.Clear();
		currentUser = null;
		lastError = web.error;
		if (string.IsNullOrEmpty(lastError))
		{
			if (this.OnLogoutCompleted != null)
			{
				this.OnLogoutCompleted(null);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator RegisterCoroutine(string email, string password, string confirmPassword, string firstName, string lastName, string language, Sprite avatar)
	{
		WWWForm form = new WWWForm();
		form.AddField("Email", email);
		form.AddField("Password", password);
		form.AddField("ConfirmPassword", confirmPassword);
		form.AddField("Nome", firstName);
		form.AddField("Cognome", lastName);
		form.AddField("Lingua", language);
		WWW web = new WWW($"{apiUrl}api/account/register", form);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			if (this.OnRegisterCompleted != null)
			{
				this.OnRegisterCompleted(null);
			}
			// Logs in with the new credentials; the avatar is uploaded once the login has a token.
			Login(TipoLogin.DORDANIX, email, password, avatar);
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator PostAvatarCoroutine(Sprite avatar)
	{
		WWWForm form = new WWWForm();
		// Encodes the sprite's whole texture to PNG, not just the sprite's rect; Unity requires
		// the texture to be readable.
		form.AddBinaryData("Immagine", avatar.texture.EncodeToPNG());
		byte[] rawData = form.data;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Copying the form headers carries the multipart Content-Type and its boundary, which the
		// raw body needs in order to be parsed.
		foreach (DictionaryEntry item in form.headers)
		{
			headers.Add((string)item.Key, (string)item.Value);
		}
		headers["Authorization"] = token.FullAccessToken;
		headers["Accept-Encoding"] = "gzip, deflate";
		WWW web = new WWW($"{apiUrl}api/account/avatar", rawData, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			if (this.OnAvatarUpdated != null)
			{
				this.OnAvatarUpdated(null);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetDatiUtenteCoroutine(Sprite avatar = null)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token.FullAccessToken);
		WWW web = new WWW($"{apiUrl}api/{"account"}/{"UserInfo"}", null, headers);
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Dictionary<string, object> dito = Json.Deserialize(web.text) as Dictionary<string, object>;
			// A missing subscription date arrives as null or a non-string, and the as-cast turns
			// it into an empty string.
			currentUser = new Giocatore
			{
				Id = int.Parse(dito["giocatoreId"].ToString()),
				NomeUtente = dito["nomeUtente"].ToString(),
				NomeCompleto = dito["nomeCompleto"].ToString(),
				LinguaId = dito["linguaId"].ToString(),
				ScadenzaAbbonamento = ((dito["scadenzaAbbonamento"] as string) ?? string.Empty),
				StandardAvatar = avatar
			};
			// With no avatar supplied, it is downloaded before OnLoginCompleted fires, so
			// listeners see it whenever the download works.
			if ((UnityEngine.Object)avatar == (UnityEngine.Object)null)
			{
				yield return StartCoroutine(GetAvatarCoroutine(currentUser));
			}
			if (this.OnLoginCompleted != null)
			{
				this.OnLoginCompleted(currentUser);
			}
		}
		else if (this.OnErrorOccured != null)
		{
			this.OnErrorOccured(lastError);
		}
	}

	private IEnumerator GetAvatarCoroutine(Giocatore giocatore)
	{
		// Fetched by player id without an Authorization header. This also overwrites lastError,
		// clearing it on success.
		WWW web = new WWW($"{apiUrl}api/{"account"}/{"avatar"}/{giocatore.Id}");
		do
		{
			yield return null;
		}
		while (!web.isDone);
		lastError = web.error;
		yield return null;
		if (string.IsNullOrEmpty(lastError))
		{
			Texture2D t = web.texture;
			giocatore.StandardAvatar = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f));
		}
	}

	private void InitializeFacebook()
	{
		// Handlers are attached before any Facebook call so that this setup's results reach them.
		// An already logged-in Facebook session is exchanged at once.
		FacebookHandler.singleton.OnInitialized += OnFacebookInitialized;
		FacebookHandler.singleton.OnLoginComplete += OnFacebookLoginComplete;
		FacebookHandler.singleton.OnError += OnFacebookError;
		if (FacebookHandler.singleton.IsInitialized)
		{
			if (FacebookHandler.singleton.IsLogged)
			{
				// Storing the Facebook token makes IsValidToken true before the exchange returns;
				// RegisterExternalToken then overwrites it with the backend token.
				token.access_token = FacebookHandler.singleton.AccessToken;
				StartCoroutine(RegisterExternalToken(AppId, FacebookHandler.singleton.facebookUser.email, FacebookHandler.singleton.AccessToken, FacebookHandler.singleton.facebookUser.firstName, FacebookHandler.singleton.facebookUser.lastName, "it-IT", "Facebook"));
			}
		}
		else
		{
			FacebookHandler.singleton.InitializeFacebook();
		}
	}

	/// <summary>
	/// Shared sender for posts whose reply body is ignored; only the final error, if any, is
	/// reported.
	/// </summary>
	private IEnumerator POST(string url, WWWForm form, Dictionary<string, string> headers)
	{
		string error = string.Empty;
		int i = 0;
		do
		{
			i++;
			// The same form bytes and headers are sent on every attempt.
			WWW www = new WWW(url, form.data, headers);
			do
			{
				yield return null;
			}
			while (!www.isDone);
			error = www.error;
			yield return null;
			if (!string.IsNullOrEmpty(error))
			{
				yield return new WaitForSeconds(attemptsDelay);
			}
		}
		while (!string.IsNullOrEmpty(error) && i <= attemptsNumber);
		if (!string.IsNullOrEmpty(error))
		{
			lastError = error;
			if (this.OnErrorOccured != null)
			{
				this.OnErrorOccured(lastError);
			}
		}
	}

	/// <summary>
	/// Waits, runs one fetch to completion, then starts a fresh Polling coroutine instead of
	/// looping, so fetches never overlap. The chain ends only when StopAllCoroutines runs. Any type
	/// other than the two handled just waits and reschedules.
	/// </summary>
	private IEnumerator Polling()
	{
		yield return new WaitForSeconds(pollingInterval);
		switch (CurrentPollingApi)
		{
		case DordaNixApiType.STATO_STANZA:
			yield return StartCoroutine(GetStatoPartitaCoroutine(_tavoloCorrente));
			break;
		case DordaNixApiType.MOSSA:
			yield return StartCoroutine(GetMossaCoroutine(_tavoloCorrente, mossaCorrente));
			break;
		}
		StartCoroutine(Polling());
	}

	/// <summary>
	/// Backend credentials. The expiry fields are stored but not checked by the shown code, so
	/// validity means only a non-empty access token.
	/// </summary>
	private struct DordanixAccessToken
	{
		public string access_token;

		public string token_type;

		public int expires_in;

		public string userName;

		public string _issued;

		public string _expires;

		public bool IsValidToken => !string.IsNullOrEmpty(access_token);

		/// <summary>
		/// Authorization header value: token_type "Bearer" with access_token "abc" gives "Bearer
		/// abc".
		/// </summary>
		public string FullAccessToken => $"{token_type} {access_token}";

		public void Clear()
		{
			access_token = string.Empty;
			token_type = string.Empty;
			expires_in = -1;
			userName = string.Empty;
			_issued = string.Empty;
			_expires = string.Empty;
		}
	}
}
