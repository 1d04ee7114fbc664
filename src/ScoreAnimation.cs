/*
 * Animates a timer label counting up to GamePlay.gameTime, shown as seconds and hundredths.
 * StartCalcul runs an iTween value tween from 0 to the target minus 10 that feeds IncrementScore.
 * Its completion calls LastPart, after which Update adds the final ten units one at a time every
 * tenth frame while activateUpdate is true.
 */
using UnityEngine;

public class ScoreAnimation : MonoBehaviour {
	private int score;
	private int actualRenderedScore=0;
	public UILabel label;
	public TextMesh label3D;
	private int nbFrame=0;
	private int renderedScore;
	private bool renderLastPart=false;
	public bool activateUpdate = false;
	public ChronoScript chronoScr;
	private int seconds;
	private int milli;
	
	
	int chronoScore {
		get {
			return (int)chronoScr.score;
		}
	}

	void OnEnable() {
		activateUpdate = false;
		if (label != null)
			label.text = "00:00";
		else
			label3D.text = "00:00";
		
		label = GetComponent<UILabel>();
		iTween.Init(gameObject);
	}

	public void StartCalcul(float time) {
		actualRenderedScore = 0;
		nbFrame = 0;
			
		score = 0;

		if (label != null)
			label.text = "00:00";
		else
			label3D.text = "00:00";
		score = GamePlay.gameTime;

		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", score - 10, "time", time, "easetype", iTween.EaseType.easeOutExpo, "onupdate", "IncrementScore", "oncomplete", "LastPart"));
	}
	
	// Update is called once per frame
	void Update () {			
		// Nothing in this class sets activateUpdate to true, so the final stretch only runs once
		// it is set from outside.
		if(activateUpdate) 
		{			
			nbFrame++;
			if(renderLastPart && nbFrame%10 == 0)
			{
				if(actualRenderedScore < score)
				{
					actualRenderedScore++;
					// The value is in milliseconds: 12345 gives seconds 12 and milli (12345 -
					// 12000) / 10 = 34, shown as "12:34".
					seconds = actualRenderedScore/1000;
					milli = (actualRenderedScore - (seconds*1000))/10;
					if (label != null)
						label.text = seconds.ToString("00") + ":" + milli.ToString("00");
					else
						label3D.text = seconds.ToString("00") + ":" + milli.ToString("00");
				}
				else
				{
					renderLastPart = false;
					activateUpdate = false;
				}
			}
		}
	}
	
	void LastPart()
	{
		renderLastPart = true;
	}
	
	void IncrementScore( int newValue ) 
	{
		actualRenderedScore = newValue;
		seconds = actualRenderedScore/1000;
		milli = (actualRenderedScore - (seconds*1000))/10;
		if (label != null)
			label.text = seconds.ToString("00") + ":" + milli.ToString("00");
		else
			label3D.text = seconds.ToString("00") + ":" + milli.ToString("00");
	}
}
