/*
 * Holds the running score of a two-sided card game in static fields, one set for the player and
 * one for the opponent. Hand scores are worked out from the counters each time they are read.
 * Totals add the previous score on top, and winnerId compares the totals against Common.ScoreGoal.
 * serializableData and SetData convert all fourteen stored fields to and from a dictionary for
 * saving, and Reset zeroes them.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GameScore
{
	public static int playerCards = 0;
	public static int playerDenari;
    public static int playerPrimiera;
    public static bool playerSettebello;
    public static int playerScope;
    public static int playerNapola;
    /// <summary>
    /// Score carried over from earlier hands; the totals add the current hand on top of it.
    /// </summary>
    public static int playerPreviousScore;
	public static int playerTotalScore
    {
        get
        {
            return GetPlayerHandScore() + GameScore.playerPreviousScore;
        }
    }

	public static int opponentCards;
	public static int opponentDenari;
    public static int opponentPrimiera;
    public static bool opponentSettebello;
    public static int opponentScope;
    public static int opponentNapola;
    public static int opponentPreviousScore;
	public static int opponentTotalScore
    {
        get
        {
            return GetOpponentHandScore() + opponentPreviousScore;
        }
    }

	public static int winnerId
    {
		get
        {
			// A side wins only by reaching the goal and being strictly ahead, so equal totals at
			// or above the goal return 0, just as when neither side has reached the goal.
			if (GameScore.playerTotalScore >= Common.ScoreGoal && GameScore.playerTotalScore > GameScore.opponentTotalScore)
            {
                return 1;
            }
			else if (GameScore.opponentTotalScore >= Common.ScoreGoal && GameScore.opponentTotalScore > GameScore.playerTotalScore)
            {
                return -1;
            }

            return 0;
        }
    }

    public static Dictionary<string, object> serializableData
    {
        get
        {
            var result = new Dictionary<string, object>();

			result.Add("playerCards", GameScore.playerCards);
			result.Add("playerDenari", GameScore.playerDenari);
            result.Add("playerPrimiera", GameScore.playerPrimiera);
            result.Add("playerSettebello", GameScore.playerSettebello);
            result.Add("playerScope", GameScore.playerScope);
            result.Add("playerNapola", GameScore.playerNapola);
            result.Add("playerPreviousScore", GameScore.playerPreviousScore);
			result.Add("opponentCards", GameScore.opponentCards);
			result.Add("opponentDenari", GameScore.opponentDenari);
            result.Add("opponentPrimiera", GameScore.opponentPrimiera);
            result.Add("opponentSettebello", GameScore.opponentSettebello);
            result.Add("opponentScope", GameScore.opponentScope);
            result.Add("opponentNapola", GameScore.opponentNapola);
            result.Add("opponentPreviousScore", GameScore.opponentPreviousScore);

            return result;
        }
    }

    /// <summary>
    /// A counter gives one point only to the side that strictly leads, so a tie scores for neither
    /// side. The settebello flag adds one, and scope and napola add their counts. Example: cards 21
    /// against 19, denari 6 against 4, equal primiera, settebello, 2 scope and 0 napola gives
    /// 1+1+0+1+2+0 = 5.
    /// </summary>
    public static int GetPlayerHandScore()
    {
        int result = 0;

        if (playerCards > opponentCards)
            result++;

        if (playerDenari > opponentDenari)
            result++;

        if (playerPrimiera > opponentPrimiera)
            result++;

        if (playerSettebello)
            result++;

        result += playerScope;
        result += playerNapola;

        return result;
    }

    /// <summary>
    /// Mirror of GetPlayerHandScore; with the same example, the opponent gets only its own scope
    /// and napola.
    /// </summary>
    public static int GetOpponentHandScore()
    {
        int result = 0;

        if (opponentCards > playerCards)
            result++;

        if (opponentDenari > playerDenari)
            result++;

        if (opponentPrimiera > playerPrimiera)
            result++;

        if (opponentSettebello)
            result++;

        result += opponentScope;
        result += opponentNapola;

        return result;
    }

    /// <summary>
    /// Numbers are read through ToString and int.Parse, so any boxed numeric type from the JSON
    /// parser works. The two settebello entries must already be boxed bools. A missing key throws,
    /// and any fields after it are not set.
    /// </summary>
    public static void SetData(Dictionary<string, object> data)
    {
		GameScore.playerCards = int.Parse(data["playerCards"].ToString());
		GameScore.playerDenari = int.Parse(data["playerDenari"].ToString());
        GameScore.playerPrimiera = int.Parse(data["playerPrimiera"].ToString());
        GameScore.playerSettebello = (bool)data["playerSettebello"];
        GameScore.playerScope = int.Parse(data["playerScope"].ToString());
        GameScore.playerNapola = int.Parse(data["playerNapola"].ToString());
        GameScore.playerPreviousScore = int.Parse(data["playerPreviousScore"].ToString());
		GameScore.opponentCards = int.Parse(data["opponentCards"].ToString());
		GameScore.opponentDenari = int.Parse(data["opponentDenari"].ToString());
        GameScore.opponentPrimiera = int.Parse(data["opponentPrimiera"].ToString());
        GameScore.opponentSettebello = (bool)data["opponentSettebello"];
        GameScore.opponentScope = int.Parse(data["opponentScope"].ToString());
        GameScore.opponentNapola = int.Parse(data["opponentNapola"].ToString());
        GameScore.opponentPreviousScore = int.Parse(data["opponentPreviousScore"].ToString());
    }

    /// <summary>
    /// Zeroes every stored field, previous scores included, so both totals start again from 0.
    /// </summary>
    public static void Reset()
    {
		GameScore.playerCards = 0;
		GameScore.playerDenari = 0;
        GameScore.playerPrimiera = 0;
        GameScore.playerSettebello = false;
        GameScore.playerScope = 0;
        GameScore.playerNapola = 0;
        GameScore.playerPreviousScore = 0;
		GameScore.opponentCards = 0;
		GameScore.opponentDenari = 0;
        GameScore.opponentPrimiera = 0;
        GameScore.opponentSettebello = false;
        GameScore.opponentScope = 0;
        GameScore.opponentNapola = 0;
        GameScore.opponentPreviousScore = 0;
    }
}
