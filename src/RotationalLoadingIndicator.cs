/*
 * Turns the object about z from fromAngle towards toAngle; with the defaults, value 0.5 gives 25 −
 * 115 = −90 degrees.
 */
using UnityEngine;

public class RotationalLoadingIndicator : MonoBehaviour 
	{
	// VARIABLES //
	public float fromAngle = 25;
	public float toAngle = -205;
	public float value;
	
	private float delta;
	
	// METHODS //
	public void Value(float value)
		{
		this.value = value;
		
		delta = toAngle - fromAngle;
		transform.localEulerAngles = new Vector3(0, 0, fromAngle + (delta * value));
		}
	}
