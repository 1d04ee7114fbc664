/*
 * Shifts bands sideways while the draggable camera is pressed and moving, then eases them back to
 * their saved start positions once released. Band 0 is never moved.
 */
using UnityEngine;

public class TesMomentum : MonoBehaviour {

	public GameObject[] bandes;
	public enum Direction{Left, Right}

	private Vector3[] localPositionsSave;
	private Vector3[] localPositionsTemp;

	private float multiplier;

	public UIDraggableCamera dragCamera;

	public Direction direction;

	// Use this for initialization
	void Start () {
		localPositionsSave 	= new Vector3[bandes.Length];
		localPositionsTemp 	= new Vector3[bandes.Length];

		for(int i = 0; i < bandes.Length; i++)
		{
			localPositionsSave[i] = bandes[i].transform.localPosition;
		}
	}
	
	// Update is called once per frame
	void Update () {
		Debug.Log(dragCamera.CalculateConstrainOffset());

		if(!Mathf.Approximately(dragCamera.currentMomentum.x, 0) && dragCamera.isPressed){
            for(int i = 1; i < bandes.Length; i++)
            {
                // Earlier bands get larger multipliers: with 4 bands, band 1 gets 3 and band 3
                // gets 1.
                multiplier = bandes.Length - i;
                localPositionsTemp[i] = localPositionsSave[i];
				

				if(direction == Direction.Right){
					localPositionsTemp[i].x = localPositionsSave[i].x + (dragCamera.CalculateConstrainOffset().x * multiplier*100);
				}
				else{
					// Right scales the constrain offset by multiplier*100 and left by
					// multiplier*25*i. With 4 bands, band 1 moves 75 times the offset and band 2
					// moves 100 times.
					localPositionsTemp[i].x = localPositionsSave[i].x - (dragCamera.CalculateConstrainOffset().x * multiplier* (25*i));
				}
				bandes[i].transform.localPosition = localPositionsTemp[i];
            }
        }
        else if(!dragCamera.isPressed){
            for(int i = 1; i < bandes.Length; i++)
            {
                localPositionsTemp[i] = bandes[i].transform.localPosition;
                // The lerp factor grows with the index, so later bands return faster.
                localPositionsTemp[i].x = Mathf.Lerp(localPositionsTemp[i].x, localPositionsSave[i].x, Time.deltaTime * i);
                bandes[i].transform.localPosition = localPositionsTemp[i];
            }
        }
	}
}
