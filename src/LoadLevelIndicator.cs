/*
 * Fills a radial progress bar and grows a sun sprite while the static update flag is set. Before
 * the general loader has an async scene operation, the progress is half of its API progress. After
 * that, progress combines the scene and API progress equally. Each frame the bar eases toward that
 * progress, and StartUpdate resets the shared state for a new load.
 */
using UnityEngine;
using Prime31;

public class LoadLevelIndicator : MonoBehaviour
{

    public GeneralLoading generalLoadingScript;
	public GameObject sun;			
	public RotationalLoadingIndicator progressBar;			
	public float sunGrowSpeed = 0.003f;
	private float sunScale = 0.7f;				
	private float smoothTime = 0.5f;			
	private float loadVelocity;					
	private bool setToMid;						
	private bool loadingFinished;
	/// <summary>
	/// These fields are static, so every instance shares one progress value and one update flag.
	/// </summary>
	private static float loadingProgress;
    private static bool update;

	private static bool downloadDone = false;

	void Start()
	{
		loadingFinished = false;
		loadingProgress = 0.0f;
	}
		
	void Update()
	{
		
		if (update)
		{
			progressBar.fromAngle = 25;
			progressBar.toAngle = -205;
			if (generalLoadingScript.async != null)
			{
				downloadDone = true;
			}
            if (generalLoadingScript.APILoadProgress == 0)
            {
                progressBar.Value(0);
            }
			if (!downloadDone)
			{
                loadingProgress = generalLoadingScript.APILoadProgress * 50f / 100f;
			}
			else
			{
                if (generalLoadingScript.async != null)
                {
                    // With async.progress at 0.8 and APILoadProgress at 1, (40 + 50) / 100 gives
                    // 0.9.
                    loadingProgress = (generalLoadingScript.async.progress * 50f + generalLoadingScript.APILoadProgress * 50f) / 100f;
                }
			}

            // Past 0.99 the flag clears, but the bar keeps easing toward the last progress,
            // because the SmoothDamp call sits outside this block.
            if (loadingProgress > 0.99f)
            {
                update = false;
            }

            // At 0.003 per frame, the scale goes from 0.7 to its clamp of 1 in 100 frames.
            sunScale = Mathf.Clamp(sunScale + sunGrowSpeed, 0.7f, 1);
            sun.gameObject.transform.localScale = new Vector3(sunScale, sunScale, sunScale);
		}

		// SmoothDamp takes about half a second to catch up, and loadVelocity carries the easing
		// speed from one frame to the next.
		progressBar.Value(Mathf.SmoothDamp(progressBar.value, loadingProgress, ref loadVelocity, smoothTime));
		
	}
    public static void StartUpdate()
    {
        update = true;
        downloadDone = false;
        loadingProgress = 0;
    }
}
