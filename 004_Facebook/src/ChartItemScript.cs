/*
 * Fills one leaderboard row's text fields from the given values and sets its avatar.
 */
using UnityEngine;
using UnityEngine.UI;
using CardGames.AI.FunnyScopa;

public class ChartItemScript : MonoBehaviour 
{
	[SerializeField]
	private Text positionText;
	[SerializeField]
	private Text playerNameText;
	[SerializeField]
	private Text playerScoreText;
	[SerializeField]
	private Text playedGamesText;
	[SerializeField]
	private Text wonGamesText;
	[SerializeField]
	private Image avatarImage;

	#region Public Methods

	public void SetItem(long position, string playerName, long score, string playedGames, string wonGames)
	{
		positionText.text = position.ToString();
		playerNameText.text = playerName;		
		playerScoreText.text = score.ToString();
		playedGamesText.text = playedGames;
		wonGamesText.text = wonGames;
		// The avatar is always the same default sprite from Resources, whoever the player is.
		avatarImage.sprite = Resources.Load<Sprite>("user-default");
	}

	#endregion
}
