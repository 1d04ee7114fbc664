/*
 * Holds two unrelated helpers. RenderQueueHandler copies its inspector renderQueue value onto the
 * renderer's shared material or, when there is no renderer, onto a UITexture's material; with
 * ExecuteInEditMode this happens on inspector edits in the editor as well as at Start and on
 * Recalculate. PerturbateurFreeze is a static state machine for a level's freeze effect: Execute
 * slides two tweened objects in from the outermost step to the innermost one, and each Click moves
 * them one step back out with a sound from its table, until a click at the last step turns the
 * effect off. ResetState or Execute must run first, since Click uses the tweens and GamePlay they
 * store.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderQueueHandler : MonoBehaviour 
{
	[Range(-5000,5000)]
	public int renderQueue = 3000;

	/// <summary>
	/// Setting sharedMaterial changes the queue for every object that uses that material.
	/// </summary>
	void OnValidate () 
	{
		if(renderer != null)
			renderer.sharedMaterial.renderQueue = renderQueue;
		else if(GetComponent<UITexture>() != null)
			GetComponent<UITexture>().material.renderQueue = renderQueue;
	}

	void Start()
	{
		OnValidate();
	}
	
	public void Recalculate()
	{
		OnValidate();
	}
}

public static class PerturbateurFreeze
{
	/// <summary>
	/// Parallel tables indexed by state give the duration, the x position for each side and the
	/// sound for each step; index 4 is the outermost position, where a fresh freeze starts.
	/// </summary>
	private static float[] durations = {0.5f,0.5f,0.7f,1.3f,1.3f};
	private static float[] rightSteps = {88.56f, 109.7f, 129.8f, 202.5f, 1000f};
	private static float[] leftSteps = {-53.58f, -74.72f, -94.82f, -167.52f, -965.02f};
	private static string[] sounds = {"short", "short", "medium", "long", "long"};
	
	private static TweenPosition freezeLeft;
	private static TweenPosition freezeRight;
	private static int quantity;

	private static GamePlay gpSave;
	
	public static bool enabled = false;

	private static int state = 0;

	public static void ResetState(GamePlay gp)
	{
		gpSave = gp;

		enabled = false;
		
		state = 0;
		
		freezeLeft = gpSave.perturbateurFreezeObjectLeft.GetComponent<TweenPosition>();
		freezeRight = gpSave.perturbateurFreezeObjectRight.GetComponent<TweenPosition>();

		freezeLeft.from.x = leftSteps[4];
		freezeLeft.to.x = leftSteps[0];
		freezeLeft.duration = durations[4];
		freezeLeft.ResetToBeginning();
		
		freezeRight.from.x = rightSteps[4];
		freezeRight.to.x = rightSteps[0];
		freezeRight.duration = durations[4];
		freezeRight.ResetToBeginning();

		// A quantity of 0 in the level data means unlimited and is stored as 99999.
		quantity = GameStatus.level.perturbateur.quantity == 0 ? 99999 : GameStatus.level.perturbateur.quantity;
	}

	public static void Execute(GamePlay gp)
	{
		gpSave = gp;
		if(GameStatus.level.perturbateur.code == "freeze")
		{
			Debug.Log("Execute Freeze");

			freezeLeft = gpSave.perturbateurFreezeObjectLeft.GetComponent<TweenPosition>();
			freezeRight = gpSave.perturbateurFreezeObjectRight.GetComponent<TweenPosition>();
	
			Debug.Log("Freeze Quantity left:" + quantity);
			Debug.Log("NB Success to win:" + gpSave.nbSuccessToWin);
			// While fewer freezes remain than successes needed to win, a call fires only half the
			// time, since Random.Range(0,2) returns 0 or 1; otherwise it always fires. E.g. with 5
			// successes needed, quantities 6 and 5 fire for sure and 4 or below become a coin
			// flip.
			if(quantity < gpSave.nbSuccessToWin && quantity > 0)
			{

				if(Random.Range(0,2) == 1)
				{
					PerturbateurHandler.PerturbateurFire();

					state = 0;
					quantity--;
	
					freezeLeft.from.x = leftSteps[4];
					freezeLeft.to.x = leftSteps[0];
					freezeLeft.duration = durations[4];
					
					AudioController.PlayEffect(gpSave.longFreezeSound);
					
					freezeRight.from.x = rightSteps[4];
					freezeRight.to.x = rightSteps[0];
					freezeRight.duration = durations[4];
					
					freezeLeft.ResetToBeginning();
					freezeRight.ResetToBeginning();

					Debug.Log("Playing with Quantity:" + quantity);

					freezeLeft.PlayForward();
					freezeRight.PlayForward();
					
					enabled = true;
				}
			}
			else if(quantity > 0)
			{
				PerturbateurHandler.PerturbateurFire();
				
				state = 0;
				quantity--;
	
				freezeLeft.from.x = leftSteps[4];
				freezeLeft.to.x = leftSteps[0];
				freezeLeft.duration = durations[4];
				
				AudioController.PlayEffect(gpSave.longFreezeSound);
				
				freezeRight.from.x = rightSteps[4];
				freezeRight.to.x = rightSteps[0];
				freezeRight.duration = durations[4];
				
				freezeLeft.ResetToBeginning();
				freezeRight.ResetToBeginning();

				Debug.Log("Playing with Quantity:" + quantity);
				
				freezeLeft.PlayForward();
				freezeRight.PlayForward();
				
				enabled = true;
			}
		}
	}

	/// <summary>
	/// Each click plays the tween from step state to step state+1 with state's duration and sound;
	/// e.g. state 0 moves the right side from 88.56 to 109.7 in 0.5 s. After four clicks state is
	/// 4, and every later click only disables the effect; any state outside 0 to 4 just counts up.
	/// </summary>
	public static void Click()
	{
		Debug.Log("State Of Freeze: " + state);
		if(state >= 0 && state < 4)
		{
			if(state <= 3f)
			{
				freezeLeft.duration = durations[state];
				freezeRight.duration = durations[state];
				
				freezeLeft.from.x = leftSteps[state];
				freezeRight.from.x = rightSteps[state];
				
				if(sounds[state] == "short")
				{
					AudioController.PlayEffect(gpSave.shortFreezeSound);
				}
				else if(sounds[state] == "medium")
				{
					AudioController.PlayEffect(gpSave.mediumFreezeSound);
				}
				else if(sounds[state] == "long")
				{
					AudioController.PlayEffect(gpSave.longFreezeSound);
				}
				
				state++;
				
				freezeLeft.to.x = leftSteps[state];
				freezeRight.to.x = rightSteps[state];
				
				freezeLeft.ResetToBeginning();
				freezeRight.ResetToBeginning();

				freezeLeft.PlayForward();
				freezeRight.PlayForward();
			}
		}
		else if(state == 4)
		{
			enabled = false;
		}
		else
		{
			state ++;
		}
	}
}
