/*
 * Keeps an NGUI scroll-view camera inside horizontal limits that move with ZoomManager.zoom, and
 * moves it to the car or to another target. Awake stores the single static instance and hooks
 * CarHandler.OnForcePosition, so the static Lock, GoToCar, GoToTarget and TPToTarget calls need
 * Awake to have run first. Each frame, Update may slerp the camera toward the car. LateUpdate then
 * applies the left limit, the ZoomManager y, any locked position and the drag effect, so it
 * overrides moves made earlier in the same frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DraggablePanelAdjust : MonoBehaviour
{
	public bool rootPanel;
	[Space(10)]

	[Header("Car info")]
	public GameObject panelCar;
	public GameObject spriteCar;
	[Space(10)]

	[Header("Zoom clamp info")]
	private float maxZoomClampMax = 29828.47f;
	private float maxZoomClampMin = 3.9f;
	[Space(5)]

	private float minZoomClampMax = 29543f;
	private float minZoomClampMin = 295f;
	[Space(10)]
	public bool update;
	public Transform paralax;
	public UIDraggableCamera scrollView;

	private float saveY;
	/// <summary>
	/// Holds -999 while update is false. The first update frame after that records Time.time as the
	/// start of the move.
	/// </summary>
	private float startTime;
	public float journeyTime;
	Vector3 positionBuffer = Vector3.zero;
	Vector3 localPositionBuffer = Vector3.zero;
	/// <summary>
	/// Static: the world position captured by Lock, which LateUpdate reapplies while isLock is set.
	/// </summary>
	static Vector3 frozenPos = Vector3.zero;
	static DraggablePanelAdjust instance;
	float minX;
	float maxX;
	float tempX;
	private static bool isLock = false;
	void Awake(){
		instance = this;
		// Removed again in OnDestroy, so the static event does not keep calling a destroyed
		// object.
		CarHandler.OnForcePosition += GoToCarDelay;
	}
	void OnDestroy(){
		CarHandler.OnForcePosition -= GoToCarDelay;
	}
	public static void Lock (){		
		isLock = true;
		// Reads the static instance, so Awake must have run before this is called.
		frozenPos = instance.scrollView.transform.position;
	}
	public static void UnLock (){		
		isLock = false;
	}

	// Use this for initialization
	void Start ()
	{
		GameStatus.draggablePanelAdjust = this;	
		UIRoot temproot = GetComponentInParent<UIRoot>();
		int height = temproot.activeHeight;
		// Maps screen pixels to UIRoot units. With activeHeight 720 on a 1440-pixel-high screen
		// the factor is 0.5, so a 2560x1440 screen gets a 1280x720 clip range, rounded up.
		float pixelSizeAdjustment = (float)height / Screen.height;
		GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, Mathf.Ceil(Screen.width * pixelSizeAdjustment), Mathf.Ceil(Screen.height * pixelSizeAdjustment));
	}
	public void UpdateRightClamp(GameObject go)
	{
		// The object's world position is converted to the scroll view's local space. Both right
		// limits get the same x, so maxX in LateUpdate stops depending on zoom.
		this.minZoomClampMax = this.scrollView.transform.InverseTransformPoint(go.transform.position).x;
		this.maxZoomClampMax = this.scrollView.transform.InverseTransformPoint (go.transform.position).x;		
	}
	public static void UpdateRightClampAuto(){
		// With no last wall, the previous right limit stays in place.
		if(PartialLevelBuilder.lastWallOfDecor != null){
			instance.UpdateRightClamp(PartialLevelBuilder.lastWallOfDecor.gameObject);
		}
	}
	// Update is called once per frame
	void Update ()
	{
		if (update) {
			if (startTime == -999.0f) {
				startTime = Time.time;
			}
			saveY = scrollView.transform.position.y;
			// Slerp clamps t to 1, so once journeyTime seconds have passed the camera sits on the
			// car every frame.
			scrollView.transform.position = Vector3.Slerp (scrollView.transform.position, spriteCar.transform.position, (Time.time - startTime) / journeyTime);
		} else {
			if (startTime != -999.0f) {
				startTime = -999.0f;
			}
		}
	}
	void LateUpdate(){
		// The left limit runs from maxZoomClampMin at zoom 1 to minZoomClampMin at zoom 0. At zoom
		// 0.5 it is 3.9 + 0.5 * 291.1 = 149.45.
		minX = maxZoomClampMin + ((1f - ZoomManager.zoom) * Mathf.Abs(maxZoomClampMin - minZoomClampMin));
		maxX = maxZoomClampMax + ((1f - ZoomManager.zoom) * Mathf.Abs(maxZoomClampMax - minZoomClampMax));
		// The left limit never drops below 103.86 and never passes maxX, so at zoom 1 the 3.9
		// becomes 103.86.
		minX = Mathf.Clamp (minX, 103.86f, maxX);
		tempX = Mathf.Clamp(scrollView.transform.localPosition.x, minX, maxX);

		localPositionBuffer = scrollView.transform.localPosition;
		// Only the left limit holds the camera: the right one is measured from where the camera
		// stood when it was set, so holding it could keep the camera off the car.
		localPositionBuffer.x = Mathf.Max(localPositionBuffer.x, minX);
		// Y always comes from ZoomManager, which discards any vertical drag.
		localPositionBuffer.y = ZoomManager.camPositionBuffer.y;
		scrollView.transform.localPosition = localPositionBuffer;

		if(isLock){
			// This runs after the clamp, so a locked camera stays at frozenPos even when that
			// point lies outside the limits.
			scrollView.transform.position = frozenPos;
		}
		// Past local x 1500, with either decor flag set, dragging uses plain momentum. In every
		// other case it uses MomentumAndSpring.
		if((GameStatus.isOnDLCDecor && scrollView.transform.localPosition.x > 1500f) || (GameStatus.isDecorLoadedLastOfLD && scrollView.transform.localPosition.x > 1500f)){
			if(scrollView.dragEffect != UIDragObject.DragEffect.Momentum)
				scrollView.dragEffect = UIDragObject.DragEffect.Momentum;
		}else{
			scrollView.dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
		}
	}
	public void AdjustCarPlateau ()
	{
		UpdateRightClamp(PartialLevelBuilder.lastLevelGO);
		// Snaps the camera to the car, then clamps world x to 10..149. A car at x 200 leaves the
		// camera at 149.
		scrollView.transform.position = spriteCar.transform.position;

		tempX = Mathf.Clamp(scrollView.transform.position.x, 10f, 149f);
		positionBuffer = scrollView.transform.position;
		positionBuffer.x = tempX;
		scrollView.transform.position = positionBuffer;
	}

	public void GoToCarDelay(){
		// On first launch no move starts, but the right limit is still refreshed.
		if (!SQ.API.Infos.firstLaunch) {
			StartCoroutine(GoToCarDelay_CR (1));
		}
		UpdateRightClampAuto ();

	}

	public IEnumerator GoToCarDelay_CR (int time = 0)
	{		
		// Removes the handler added by LoadDecorAndGoToCar before waiting, so a later generation
		// does not trigger another move.
		PartialLevelBuilder.OnGenerationFinished -= OnGenerationFinishedGoToCar;
		yield return new WaitForSeconds(time);
		GoToCar();
	}
	public void LoadDecorAndGoToCar ()
	{
		if(GameStatus.lastDecorNameReached != GameStatus.currentDecorLoadedName)
		{
			// When the decor has to change, the move waits until generation finishes and
			// OnGenerationFinishedGoToCar fires.
			GameStatus.gameNav.ChangeDecor(GameStatus.lastDecorNameReached, GameStatus.lastDecorReached);
			PartialLevelBuilder.OnGenerationFinished += OnGenerationFinishedGoToCar;
			
		} 
		else 
		{
			GoToCar();
		}
	}
	
	private void OnGenerationFinishedGoToCar (string decorName, int decorID)
	{
		GoToCarDelay();
	}
	public static void GoToTarget (Transform target)
	{
		SpringPosition springPosition = instance.scrollView.GetComponent<SpringPosition>();
		
		if(springPosition == null)
		{
			springPosition = instance.scrollView.gameObject.AddComponent<SpringPosition>();
		}
		
		// Only x follows the target. Y is set to the current y, so the spring moves the camera
		// horizontally. An existing SpringPosition is reused, and its other settings are left as
		// they were.
		springPosition.worldSpace = true;
		springPosition.strength = 5;
		springPosition.target.x = target.transform.position.x;
		springPosition.target.y = springPosition.transform.position.y;
		springPosition.enabled = true;
	}
	public static void TPToTarget (Transform target)
	{
		// Moves the camera at once with no spring, keeping y and z.
		instance.scrollView.transform.position = new Vector3(target.transform.position.x, instance.scrollView.transform.position.y, instance.scrollView.transform.position.z);
	}
	public static void GoToCar ()
	{
		SpringPosition springPosition = instance.scrollView.GetComponent<SpringPosition>();
		
		if(springPosition == null)
		{
			springPosition = instance.scrollView.gameObject.AddComponent<SpringPosition>();
		}
		
		springPosition.worldSpace = true;
		springPosition.strength = 5;
		// The same spring move as GoToTarget, aimed at the car sprite.
		springPosition.target.x = instance.spriteCar.transform.position.x;
		springPosition.target.y = springPosition.transform.position.y;
		springPosition.enabled = true;
	}
}
