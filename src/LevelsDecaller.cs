/*
 * Shifts sibling level entries by offSet to open or close a gap around this entry, using decal to
 * count net shifts right minus left.
 */
using UnityEngine;

public class LevelsDecaller : MonoBehaviour {

	Transform levels;
	int numLevel;
	
	int nbDecalL;
	int nbDecalR;
	int decal;
	
	public Vector3 offSet;
	
	public void DecalLevels(bool right) {
		this.levels = transform.parent;
		this.numLevel = GetComponentInChildren<LevelHandler>().numLvl;
		
		Transform item;
		
		for(int i = 0; i < levels.childCount; i++) {
			
			item = levels.GetChild(i);
			
			// From rest, going right moves this level and later ones right, and going left moves
			// this level and earlier ones left; the opposite move then picks the same group,
			// undoing the shift.
			if(right) {
				if(decal < 0) {
					if(item.GetComponentInChildren<LevelHandler>().numLvl <= numLevel) {
						item.transform.position+=offSet;
					}
				} else {
					if(item.GetComponentInChildren<LevelHandler>().numLvl >= numLevel) {
						item.transform.position += offSet;
					}
				}
			} else {
				
				if(decal > 0) {
					if(item.GetComponentInChildren<LevelHandler>().numLvl >= numLevel) {
						item.transform.position -= offSet;
					}
				} else {
					if(item.GetComponentInChildren<LevelHandler>().numLvl <= numLevel) {
						item.transform.position -= offSet;
					}
				}
				
			}
		}
		if (right) 
			decal++;
		else
			decal--;
	}
}
