/*
 * Test harness for decor loading: Start refreshes the database, and Load builds the named decor
 * and numbered layout under decorRoot.
 */
using UnityEngine;

public class TestPartialLevelBuilder : MonoBehaviour {

	public MainDatabase mainDatabase;
	public GameObject decorRoot;
	
	public string decorNameToTest ;
	public int numDecorLDToLoad;
	
	void Start(){
		mainDatabase.UpdateDB();
	}
	
	public void Load(){
		PartialLevelBuilder.Init(decorRoot);
		PartialLevelBuilder.GenerateDecorAndLD(decorNameToTest , numDecorLDToLoad);
	}
	
	public  void SetNameToTest(string name){
		decorNameToTest = name;
	}
	
	public void SetIDToTest(string id ){
		Debug.Log("ID : " + id);
		if (id=="0"){numDecorLDToLoad = 0 ; return;}
		// int.Parse throws on non-numeric text; "0" returns early with the same value.
		numDecorLDToLoad = int.Parse(id) ;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
