/*
 * Shows the three-star threshold, the level number and an optional reward for a level on labels
 * held by one scene instance. Awake stores that instance in a static field, and both Maj overloads
 * write through it, so Awake must run before either is called. A reward above zero shows the
 * reward label and widens the score band (622 or 1244 in HD, otherwise 491 or 982).
 */
using UnityEngine;

public class ScoreNeededDisplayer : MonoBehaviour
{
	public UILabel label3stars;

	public UILabel levelNum;

	public UILabel levelReward;

	public UIWidget bandeScore;

	/// <summary>
	/// Last instance to run Awake; a second displayer replaces the first.
	/// </summary>
	private static ScoreNeededDisplayer instance;

	private void Awake ()
	{
		ScoreNeededDisplayer.instance = this;
	}

	public static void Maj (Level level)
	{
		Score score = level.score;
		ScoreNeededDisplayer.instance.label3stars.text = ScoreNeededDisplayer.ParseScoreIntToString (score.scoreEtoile3);
		if (level.reward > 0) {
			ScoreNeededDisplayer.instance.bandeScore.width = ((!AMTools.isHD) ? 622 : 1244);
			ScoreNeededDisplayer.instance.levelReward.gameObject.SetActive (true);
			ScoreNeededDisplayer.instance.levelReward.text = "ET " + level.reward;
		} else {
			ScoreNeededDisplayer.instance.bandeScore.width = ((!AMTools.isHD) ? 491 : 982);
			ScoreNeededDisplayer.instance.levelReward.gameObject.SetActive (false);
		}
		ScoreNeededDisplayer.instance.levelNum.text = level.numLvl.ToString ();
	}

	private void OnEnable ()
	{
		ScoreNeededDisplayer.Maj ();
	}

	/// <summary>
	/// Does nothing while GameStatus.level is null.
	/// </summary>
	public static void Maj ()
	{
		if (GameStatus.level != null) {
			Score score = GameStatus.level.score;
			ScoreNeededDisplayer.instance.label3stars.text = ScoreNeededDisplayer.ParseScoreIntToString (score.scoreEtoile3);
			if (GameStatus.level.reward > 0) {
				ScoreNeededDisplayer.instance.bandeScore.width = ((!AMTools.isHD) ? 622 : 1244);
				ScoreNeededDisplayer.instance.levelReward.gameObject.SetActive (true);
				ScoreNeededDisplayer.instance.levelReward.text = "ET " + GameStatus.level.reward;
			} else {
				ScoreNeededDisplayer.instance.bandeScore.width = ((!AMTools.isHD) ? 491 : 982);
				ScoreNeededDisplayer.instance.levelReward.gameObject.SetActive (false);
			}
			ScoreNeededDisplayer.instance.levelNum.text = GameStatus.level.numLvl.ToString ();
		}
	}

	private static string ParseScoreIntToString (int time)
	{
		// Integer division truncates: 45239 gives 45 and 239/10 = 23, so "45:23".
		return (time / 1000).ToString ("00") + ":" + ((time - time / 1000 * 1000) / 10).ToString ("00");
	}
}
