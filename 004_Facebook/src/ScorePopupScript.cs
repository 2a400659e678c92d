/*
 * Fills the end-of-hand score popup from the static GameScore values and plays fireworks when the
 * player wins. Start localizes the Text components and keeps the LanguageManager, which LoadData
 * then uses for titles and button captions, so LoadData must not run before Start has set it.
 * Fireworks reschedules itself by name with Invoke until its counter passes 15, and StopFireworks
 * ends the chain by raising the counter.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScorePopupScript : MonoBehaviour
{
    public Text titleText;
    public Text playerTitleText;
    public Text opponentTitleText;
    public Text playButtonText;
    public Text napolaCaptionText;

    public Text playerCardsText;
    public Text playerDenariText;
    public Text playerPrimieraText;
    public Text playerSettebelloText;
    public Text playerScopeText;
    public Text playerNapolaText;
    public Text playerHandScoreText;
    public Text playerPreviousScoreText;
    public Text playerTotalScoreText;

    public Text opponentCardsText;
    public Text opponentDenariText;
    public Text opponentPrimieraText;
    public Text opponentSettebelloText;
    public Text opponentScopeText;
    public Text opponentNapolaText;
    public Text opponentHandScoreText;
    public Text opponentPreviousScoreText;
    public Text opponentTotalScoreText;

    public GameObject firework;

    /// <summary>
    /// Counts spawned fireworks; reset to 0 each time a win is shown.
    /// </summary>
    private int fireworksCount;

    SmartLocalization.LanguageManager languageManager;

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
    }

    public void LoadData()
    {
        // Two players get the singular titles; any other count gets the plural team titles.
        if (Common.numberOfPlayers == 2)
        {
            playerTitleText.text = languageManager.GetTextValue("Text.Me");
            opponentTitleText.text = languageManager.GetTextValue("Text.Opponent");
        }
        else
        {
            playerTitleText.text = languageManager.GetTextValue("Text.Our");
            opponentTitleText.text = languageManager.GetTextValue("Text.Opponents");
        }

        // A winnerId of 0 means the game goes on and the title text is left as it is; 1 is a
        // player win and any other id is a loss.
        if (GameScore.winnerId != 0)
        {
            if (GameScore.winnerId == 1)
            {
                titleText.text = languageManager.GetTextValue("Text.Winner");
                fireworksCount = 0;
                SoundsManagerScript.singleton.PlaySound("fireworks", 0.5f);
                Invoke("Fireworks", 0.5f);
            }
            else
            {
                titleText.text = languageManager.GetTextValue("Text.Loser");
            }
            playButtonText.text = languageManager.GetTextValue("Button.NewGame");
        }
        else
        {
            playButtonText.text = languageManager.GetTextValue("Button.ContinueGame");
        }

        playerCardsText.text = GameScore.playerCards.ToString();
        playerDenariText.text = GameScore.playerDenari.ToString();
        playerPrimieraText.text = GameScore.playerPrimiera.ToString();
        // Settebello is a bool, shown as 1 or 0.
        playerSettebelloText.text = (GameScore.playerSettebello ? 1 : 0).ToString();
        playerScopeText.text = GameScore.playerScope.ToString();
        playerHandScoreText.text = GameScore.GetPlayerHandScore().ToString();
        playerPreviousScoreText.text = GameScore.playerPreviousScore.ToString();
        playerTotalScoreText.text = GameScore.playerTotalScore.ToString();

        opponentCardsText.text = GameScore.opponentCards.ToString();
        opponentDenariText.text = GameScore.opponentDenari.ToString();
        opponentPrimieraText.text = GameScore.opponentPrimiera.ToString();
        opponentSettebelloText.text = (GameScore.opponentSettebello ? 1 : 0).ToString();
        opponentScopeText.text = GameScore.opponentScope.ToString();
        opponentHandScoreText.text = GameScore.GetOpponentHandScore().ToString();
        opponentPreviousScoreText.text = GameScore.opponentPreviousScore.ToString();
        opponentTotalScoreText.text = GameScore.opponentTotalScore.ToString();

        // Napola rows appear only for the ScopaAsso game type; otherwise their texts are disabled
        // rather than cleared.
        if (Common.ScopaAsso)
        {
            napolaCaptionText.enabled = true;
            playerNapolaText.enabled = true;
            playerNapolaText.text = GameScore.playerNapola.ToString();
            opponentNapolaText.enabled = true;
            opponentNapolaText.text = GameScore.opponentNapola.ToString();
        }
        else
        {
            napolaCaptionText.enabled = false;
            playerNapolaText.enabled = false;
            opponentNapolaText.enabled = false;
        }
    }

    private void Fireworks()
    {
        // Picks a random position between -5 and 6 on x and y, at z -2; each firework is destroyed
        // 1 s after it spawns.
        Vector3 firePosition = new Vector3(Random.Range(-5f, 6f), Random.Range(-5f, 6f), -2f);
        GameObject fire = Instantiate(firework, firePosition, Quaternion.identity) as GameObject;
        Destroy(fire, 1f);
        fireworksCount++;
        // The count is checked after incrementing, so a chain started at 0 spawns 16 fireworks,
        // one every 0.5 s.
        if (fireworksCount <= 15)
        {
            Invoke("Fireworks", 0.5f);
        }
    }

    public void StopFireworks()
    {
        // With the count at 15, the next pending call still spawns one firework, raises the count
        // to 16 and does not reschedule.
        fireworksCount = 15;
        SoundsManagerScript.singleton.StopSound("fireworks");
    }
}
