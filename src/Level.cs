/*
 * Serializable data for one level. The constructor copies its arguments and turns a null question
 * list into an empty one. It always starts the level unfinished, and it maps a category string
 * onto TypeLevel.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Level {

	public int numLvl;
	public Score score;
	public int nbQuestions;
	public int universeID;
	public List<Question> listQuestions = new List<Question>();
	public Theme theme;
	public int fuelMalusFactor;
	public string hash;
	public PerturbateurData perturbateur;
	public bool finished;
	public int decorID;
	public int idInDecor;
	/// <summary>
	/// Both fail limits default to -1.
	/// </summary>
	public int failLimitNoQuit = -1;
	public int failLimitQuit = -1;
	public enum TypeLevel {Endurance,Challenge,Vitesse,Zero, None};
	public TypeLevel typeLevel = TypeLevel.None;
	public int reward;
	public bool rewardGotten;

	/// <summary>
	/// Optional arguments let callers give only the number, score, question count and universe; all
	/// other fields then take the defaults listed here.
	/// </summary>
	public Level(	int numLvl,
	             	Score score,
	             	int nbQuestions,
	             	int universeID,
	             	List<Question> listQuestions = null,
	             	Theme theme = null,
	             	PerturbateurData perturbateur = null,
	             	int fuelMalusFactor = 0,
	             	string hash = "", int decorID = 0, int idInDecor = 0,
	             	int failLimitNoQuit = -1,  int failLimitQuit = -1,
	             	string category = "none",
	             	int rewardAmount = 0,
	             	bool rewardGotten = false) {
		
		this.numLvl  = numLvl;
		this.score = score;
		this.nbQuestions = nbQuestions;
		this.universeID = universeID;
		this.listQuestions = listQuestions == null ? new List<Question>() : listQuestions;
		this.theme = theme;
		this.fuelMalusFactor = fuelMalusFactor;
		this.hash = hash;
		this.perturbateur = perturbateur;
		this.finished = false;
		this.decorID = decorID;
		this.idInDecor = idInDecor;
		this.failLimitNoQuit = failLimitNoQuit;
		this.failLimitQuit = failLimitQuit;
		this.reward = rewardAmount;
		this.rewardGotten = rewardGotten;
		// Matching is exact and case sensitive: "zerofaute" gives Zero, while "Vitesse" or any
		// unlisted string falls to None, the same as "none".
		switch (category){
		case "endurance":
			typeLevel = TypeLevel.Endurance;
			break;
		case "challenge":
			typeLevel = TypeLevel.Challenge;
			break;
		case "vitesse":
			typeLevel = TypeLevel.Vitesse;
			break;
		case "zerofaute":
			typeLevel = TypeLevel.Zero;
			break;
		case "none":
			typeLevel = TypeLevel.None;
			break;
		default:
			typeLevel = TypeLevel.None;
			break;
		}
 	}
	
}
