/*
 * Game chronometer that runs its own clock, now, forward by frame time times scaleTime while the
 * game is in play and running. It shows the time since time as seconds:hundredths. startTime and
 * endTime bound the current segment: pause and freeze set endTime, resume sets startTime, and
 * timeInt reads the span between them. CoolChrono changes the speed, and ResetCoolChrono restores
 * the value saved in Awake.
 */
using UnityEngine;
using System.Collections;
using System;

public class ChronoScript : MonoBehaviour {

	public UILabel chronoLabel;
	public GameObject chronoStrong;
	private DateTime time;
    public double score;
	public bool running;
	
	private DateTime now;
	private DateTime startTime;
	private DateTime endTime;
	bool downSized = false;
	public float scaleTime;
    private float _OriginalScaleTime;

    private string secondText;
    private string millText;
    private string concat;
    private int second;
    private int mill;

	public ChronoScript(){
	}

	public int timeInt {
		get {
			return (int) (endTime - startTime).TotalMilliseconds;
		}
		// Moves endTime relative to startTime, so reading timeInt back returns the value that was
		// set.
		set{
			endTime = startTime.AddMilliseconds(value);
		}
	}

    void Awake() {
        _OriginalScaleTime = scaleTime;
    }
	void OnEnable(){
		time = DateTime.Now;
        now = DateTime.Now;
        downSized = false;
        chronoLabel.MakePixelPerfect ();
        chronoStrong.GetComponent<UILabel> ().MakePixelPerfect ();
	}
	void Update () {
		if (GameStatus.status == GameStatus.Status.Game) {
			if (running) {
                // Time.deltaTime already follows Time.timeScale, so a slowed game also slows this
                // clock.
                now = now.AddSeconds(Time.deltaTime * scaleTime);
				score = (now-time).TotalMilliseconds;
                // Minutes are folded into seconds, so 75 s shows as 75 rather than 15.
                second = 60 * (now-time).Minutes + (now-time).Seconds;
                mill = (now - time).Milliseconds;



                secondText = second <10 ? "0"+second : "" + second;
				// Milliseconds divided by 10 give hundredths, e.g. 437 ms → 43 → "43".
				millText = mill/10 <10 ? "0"+mill/10 : "" + mill/10;
				concat = secondText + ":" + millText;
		
	

				if(!concat.Equals(chronoLabel.text)){
					chronoLabel.text = concat;
				}
				// Above 100 seconds the display needs three digits, so both labels shrink once by
				// 0.9; OnEnable clears the flag.
				if (second>100 && !downSized) {
					chronoLabel.transform.localScale =chronoLabel.transform.localScale*.9f;
					chronoStrong.transform.localScale =chronoStrong.transform.localScale*.9f;
					chronoStrong.GetComponent<UILabel>().text = "000:00";
					downSized = true;
				}
			}
		}
	}

	public void PauseChrono(int malus = 0){
		running = false;
		endTime = now;
	}
	public void FreezeChrono(){
		running = false;
		endTime = now;
	}
	public void CoolChrono(float nvalue){
		scaleTime = nvalue;
	}
    public void ResetCoolChrono()
    {
        scaleTime = _OriginalScaleTime;
    }

	public void ResetChrono(){
        running = true;
        time = DateTime.Now;
        chronoLabel.text = "00:00";
        now = DateTime.Now;
        startTime = now;
	}
	
	public void ResumeChrono(){
		running = true;
		startTime = now;
	}
	public void ResumeChronoIn(float sec){
		StartCoroutine (ResumeChronoIn_CR(sec));
	}

	
	IEnumerator ResumeChronoIn_CR(float sec){
		yield return new WaitForSeconds (sec);
		// Skips the resume if a freeze started during the wait.
		if (!BonusHandler.isFrozen) {
			running = true;
			startTime = now;
		}
	}

	public void SetEnd(){
		endTime = now;
	}

	public void RemoveTime(int time){
		SetEnd();
		// Subtracts whole seconds, so timeInt drops by time × 1000.
		endTime = endTime.Subtract(new System.TimeSpan(0, 0, time));
	}

	public void AdjustChrono(int time){
		// Formats milliseconds, e.g. 12345 → "12" and 345/10 = 34 → "12:34".
		chronoLabel.text = (time/1000).ToString("00")+":"+((time - ((time/1000)*1000))/10).ToString("00");
	}

	
}
