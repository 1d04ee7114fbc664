/*
 * Holds three integer scores, set in order by the constructor and serialized with each Level.
 */
using UnityEngine;

[System.Serializable]
public class Score  {

	public int scoreEtoile1;
	public int scoreEtoile2;
	public int scoreEtoile3;

	public Score (int scoreEtoile1, int scoreEtoile2, int scoreEtoile3) {
		this.scoreEtoile1 = scoreEtoile1;
		this.scoreEtoile2 = scoreEtoile2;
		this.scoreEtoile3 = scoreEtoile3;

	}
}
