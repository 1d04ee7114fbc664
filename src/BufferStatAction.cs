/*
 * Holds the follow-up action a component has queued, starting as none.
 */
using UnityEngine;

public class BufferStatAction : MonoBehaviour {

	public NEXT_ACTION action = NEXT_ACTION.none;

	public enum NEXT_ACTION{
		none,
		replay,
		next,
		menu,
		nextNotAuto
	}
}
