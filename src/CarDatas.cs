/*
 * One car's name, code, hash and unlock flag, as loaded from the server or the local Cars table.
 */
using UnityEngine;

public class CarDatas {
	public string carName;
	public string code;
	public string hash;
	public bool unlocked;
	
	public CarDatas(string carName,string code,string hash,bool unlocked) {
		this.carName = carName;
		this.code = code;
		this.hash = hash;
		this.unlocked = unlocked;
		
		
	}
}
