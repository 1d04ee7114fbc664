/*
 * Fills this object's UILabel with the level number and the one-star and three-star thresholds,
 * each split into two two-digit fields. In tutorial mode the thresholds come from the level 1 row
 * of the Levels table; otherwise they come from GameStatus.level. When neither applies, the label
 * is left as it was.
 */
using System.Text;
using UnityEngine;

public class MinTime : MonoBehaviour
{
	private UILabel label;

	private int scoreEtoile1;

	private int scoreEtoile3;

	private bool tuto;

	private Level level;

	private StringBuilder sb;

	private void OnEnable ()
	{
		this.label = base.GetComponent<UILabel> ();
		// Tutorial mode needs the firstLaunch key to exist and hold 0; a missing key uses the
		// normal path.
		if (PlayerPrefs.HasKey ("firstLaunch") && PlayerPrefs.GetInt ("firstLaunch") == 0) {
			this.tuto = true;
			// Indexing the first result assumes the Levels table has a row with numLevel = 1.
			SQLiteAPIRow levelRow = DatabaseHandler.database.SelectAllFromTable ("Levels", "numLevel = 1", 1) [0];
			Score score = new Score ((int)levelRow.FindData ("uneEtoile").dataValue, (int)levelRow.FindData ("deuxEtoile").dataValue, (int)levelRow.FindData ("troisEtoile").dataValue);
			this.level = new Level (1, score, 0, 0, null, null, null, 0, string.Empty, 0, 0, -1, -1, "none", 0, false);
			this.scoreEtoile1 = this.level.score.scoreEtoile1;
			this.scoreEtoile3 = this.level.score.scoreEtoile3;
		} else if (GameStatus.level != null) {
			this.tuto = false;
			this.scoreEtoile1 = GameStatus.level.score.scoreEtoile1;
			this.scoreEtoile3 = GameStatus.level.score.scoreEtoile3;
		}
		this.sb = new StringBuilder ();
		this.UpdateLabel ();
	}

	/// <summary>
	/// Relies on OnEnable having created sb first. The shown number is numLvl plus one, and only
	/// the normal branch adds the trailing " MAX".
	/// </summary>
	public void UpdateLabel ()
	{
		if (this.tuto) {
			if (this.level != null) {
				this.sb.Remove (0, this.sb.Length);
				this.sb.Append ("NIVEAU ");
				this.sb.Append (this.level.numLvl + 1);
				this.sb.Append (" : ");
				this.sb.Append (Mathf.FloorToInt (this.scoreEtoile1 * 0.001f).ToString ("00"));
				this.sb.Append (":");
				// Example: 45230 gives FloorToInt(45.23) = 45, then (45230 − 45000)×0.1 = 23, so
				// the label reads "45:23".
				this.sb.Append ((Mathf.FloorToInt (this.scoreEtoile1 - Mathf.FloorToInt (this.scoreEtoile1 * 0.001f) * 1000) * 0.1f).ToString ("00"));
				this.sb.Append (" MAX \n 3 ETOILES : ");
				this.sb.Append (Mathf.FloorToInt (this.scoreEtoile3 * 0.001f).ToString ("00"));
				this.sb.Append (":");
				this.sb.Append ((Mathf.FloorToInt (this.scoreEtoile3 - Mathf.FloorToInt (this.scoreEtoile3 * 0.001f) * 1000) * 0.1f).ToString ("00"));
				this.label.text = this.sb.ToString ();
			}
		} else if (GameStatus.level != null) {
			this.sb.Remove (0, this.sb.Length);
			this.sb.Append ("NIVEAU ");
			this.sb.Append (GameStatus.level.numLvl + 1);
			this.sb.Append (" : ");
			this.sb.Append (Mathf.FloorToInt (this.scoreEtoile1 * 0.001f).ToString ("00"));
			this.sb.Append (":");
			this.sb.Append ((Mathf.FloorToInt (this.scoreEtoile1 - Mathf.FloorToInt (this.scoreEtoile1 * 0.001f) * 1000) * 0.1f).ToString ("00"));
			this.sb.Append (" MAX \n 3 ETOILES : ");
			this.sb.Append (Mathf.FloorToInt (this.scoreEtoile3 * 0.001f).ToString ("00"));
			this.sb.Append (":");
			this.sb.Append ((Mathf.FloorToInt (this.scoreEtoile3 - Mathf.FloorToInt (this.scoreEtoile3 * 0.001f) * 1000) * 0.1f).ToString ("00"));
			this.sb.Append (" MAX");
			this.label.text = this.sb.ToString ();
		}
	}
}
