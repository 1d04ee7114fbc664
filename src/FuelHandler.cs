/*
 * Drives a fuel gauge needle, with static helpers that set fuel and tank capacity in GameStatus
 * and the database. The needle angle is 180 × clamp(fuel, 0, 75) / 75, so fuel 30 gives 72
 * degrees. UpdatePointer swings the needle up to maxRotation and RotationComplete brings it back
 * to the angle. SetFuelCapacity also restarts the replenish timer when a FuelBackgroundCalculator
 * instance exists.
 */
using UnityEngine;

public class FuelHandler : MonoBehaviour {

	float realAngle;
	float angle;
	int fuel;

	Vector3 rotation;
	float maxRotation = 360;
	float baseRotation = 180;
	float deltaRotation = 180;
	bool updatePointer;

	void OnEnable () {
		// Reads fuel from the Players row with the highest oid.
		fuel = (int)DatabaseHandler.database.SelectItemFromTable ("Players", "fuel", "oid = (select max(oid) from Players)", 1) [0].FindData ("fuel").dataValue;
		angle = deltaRotation*(Mathf.Clamp(fuel, 0, 75)/75f);
		realAngle = angle;
		// The z angle is 360 − angle + 90, e.g. 360 − 72 + 90 = 378 for fuel 30.
		transform.localEulerAngles = new Vector3 (0, 0, ((maxRotation) - realAngle)+90);
		rotation = transform.localEulerAngles;
	}


	public void UpdatePointer(){
		fuel = GameStatus.fuel;
		angle = deltaRotation*(Mathf.Clamp(fuel, 0, 75)/75f);
		// First of two 0.2-second tweens; its oncomplete starts the return leg.
		iTween.ValueTo (gameObject, iTween.Hash ("from", (maxRotation-angle), "to", maxRotation, "time", .2f, "onupdate", "RotationAiguille", "oncomplete", "RotationComplete"));
	}
	void RotationAiguille(float newValue){
		realAngle = newValue;
		rotation.z = realAngle;
		rotation.z += 90;
		transform.localEulerAngles = rotation;
	}
	void RotationAiguilleSecondStep(float newValue){
		realAngle = newValue;
		rotation.z = realAngle;
		rotation.z += 90;
		transform.localEulerAngles = rotation;
	}
	void RotationComplete(){
		iTween.ValueTo (gameObject, iTween.Hash ("from", maxRotation, "to", (maxRotation-angle), "time", .2f, "onupdate", "RotationAiguilleSecondStep"));
	}




	public static void SetFuel(int nvalue, bool update = false){
		Debug.LogError ("Setting fuel to : " + nvalue);
		GameStatus.fuel = nvalue;
		DatabaseHandler.database.UpdateTable ("Players", new System.Collections.Generic.List<SQLiteAPIData>{
			new SQLiteAPIData("fuel", GameStatus.fuel)
		}, "1");
		if (update) {
			// Resetting lastUpdateFuel makes replenishment count from now.
			DatabaseHandler.database.UpdateTable ("Parametres", new System.Collections.Generic.List<SQLiteAPIData>{
				new SQLiteAPIData("key", "lastUpdateFuel"),
				new SQLiteAPIData("value", System.DateTime.UtcNow.ToString())
			}, "key = 'lastUpdateFuel'");

		}
		HUDMajValue.UpdateTxtAll ();
	}
	public static void SetFuelCapacity(int nvalue, bool fillItUp = false){
		Debug.LogError ("Setting fuelCapacity to : " + nvalue);
		GameStatus.maxFuel = nvalue;
		if (fillItUp) {
			// Filling to the new capacity also resets the replenish timestamp.
			SetFuel (nvalue, true);
		}
		DatabaseHandler.database.UpdateTable ("Parametres", new System.Collections.Generic.List<SQLiteAPIData>{
			new SQLiteAPIData("key", "fuelCapacity"),
			new SQLiteAPIData("value", nvalue)
		}, "key = 'fuelCapacity'");
		// Recomputes the countdown against the new capacity.
		if (FuelBackgroundCalculator.instance != null) {
			FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC ();
		}
		HUDMajValue.UpdateTxtAll ();
	}
    public static void LoadFuelCapacityFromBDD()
    {
        int res;
        System.Collections.Generic.List<SQLiteAPIRow> results = DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'fuelCapacity'", -1);
        // Falls back to a capacity of 100 when no row exists.
        if (results.Count > 0)
            res = int.Parse(results[0].FindData("value").dataValue.ToString());
        else
            res = 100;
        Debug.LogError("Setting fuelCapacity (from BDD) to : " + res);
        GameStatus.maxFuel = res;
        HUDMajValue.UpdateTxtAll();
    }
}
