using UnityEngine;
using System.Collections;

/// <summary>
/// The results screen, on the stats item that GameNavigation shows after a level. It records the
/// stars won, shows them one by one, raises OnStarAnimationFinished, then waits for the player's
/// choice (replay, next level, menu). A choice made while the stars still show is kept in
/// nextAction and carried out once they have shown.
/// </summary>
public class StatsHandler : MonoBehaviour {

	public delegate void OnStarAnimationFinishedDelegate();
	public static event OnStarAnimationFinishedDelegate OnStarAnimationFinished;

	public static BufferStatAction.NEXT_ACTION nextAction = BufferStatAction.NEXT_ACTION.none;
	public static bool isWaitingForAnAction = false;

	public GameObject[] stars;
	public float starDelay = 0.5f;
	public ScoreAnimation scoreAnimation;
	public NewBestScoreReward newBestScoreReward;
	public SyntheEchecHandler syntheEchec;

	void OnEnable() {
		nextAction = BufferStatAction.NEXT_ACTION.none;
		isWaitingForAnAction = false;
		if (GameStatus.statsMode == GameStatus.StatsMode.Single) {
			SaveResult();
		}
		// A lost level shows its failure summary; zeroFaute: too many wrong answers took the stars
		// (as GamePlay.EndLevel decides), not the time.
		syntheEchec.gameObject.SetActive(GameStatus.nbStars == 0);
		if (GameStatus.nbStars == 0) {
			syntheEchec.UpdateSynthe(!SQ.API.Infos.firstLaunch && GameStatus.level.failLimitNoQuit >= 0 && GamePlay.nbFailed > GameStatus.level.failLimitNoQuit);
		}
		StartCoroutine(ShowStars());
	}

	/// <summary>
	/// Stars only rise; a won level (one star or more) unlocks the next one unless a wall is in
	/// the way.
	/// </summary>
	void SaveResult() {
		Level played = GameStatus.level;
		played.finished = true;
		StarsHandler.UpdateStars(GameStatus.nbStars, played.numLvl, GameStatus.currentDLCHash);
		LevelHandler next = GameStatus.GetLevelHandler(played.numLvl + 1);
		if (GameStatus.nbStars > 0 && next != null && !next.isUnlocked && WallChecker.CanUnlock(played.numLvl + 1)) {
			next.Unlock(false, false, false);
			// Unlock makes the unlocked level current; replay and next start from the one played.
			GameStatus.level = played;
		}
		StarsHandler.ComputeUniverseStars();
		WallChecker.CheckWalls();
	}

	IEnumerator ShowStars() {
		foreach (GameObject star in stars) {
			star.SetActive(false);
		}
		// The time label wakes after this handler, and its OnEnable clears activateUpdate.
		yield return null;
		scoreAnimation.StartCalcul(1f);
		scoreAnimation.activateUpdate = true;
		for (int i = 0; i < GameStatus.nbStars && i < stars.Length; i++) {
			yield return new WaitForSeconds(starDelay);
			stars[i].SetActive(true);
		}

		isWaitingForAnAction = (nextAction == BufferStatAction.NEXT_ACTION.none);
		if (OnStarAnimationFinished != null) {
			OnStarAnimationFinished();
		}
		if (GameStatus.newRecordTime) {
			newBestScoreReward.StartRewardAnimation(0f);
		}
		if (!isWaitingForAnAction) {
			Act();
		}
	}

	/// <summary>
	/// Tapped by the result buttons, each holding its action; only the first choice counts.
	/// </summary>
	public void Choose(BufferStatAction button) {
		if (nextAction != BufferStatAction.NEXT_ACTION.none) {
			return;
		}
		nextAction = button.action;
		if (isWaitingForAnAction) {
			Act();
		}
	}

	void Act() {
		isWaitingForAnAction = false;
		switch (nextAction) {
		case BufferStatAction.NEXT_ACTION.replay:
			GameStatus.gameNav.GoGameReplay();
			break;
		case BufferStatAction.NEXT_ACTION.next:
			GameStatus.gameNav.GoGameNext(true);
			break;
		case BufferStatAction.NEXT_ACTION.nextNotAuto:
			GameStatus.gameNav.GoGameNext(false);
			break;
		case BufferStatAction.NEXT_ACTION.menu:
			GameStatus.gameNav.GoMenu();
			break;
		}
	}
}
