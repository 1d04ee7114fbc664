using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// Places friend cars on the level map and stacks cars that share a level so they sit side by side
/// instead of overlapping.
/// </summary>
public class FriendCarMapHandler: MonoBehaviour
{
	public FriendCarMap[] friendCars; // Liste des boutons de map pour chaque personnages (mettre le géré niveau similaire)

	// offset entre les voitures dans les niveaux similaires
	public float minimalOffset;

	// maximum de voitures par niveau
	public int maxCarPerLevel;

	/// <summary>
	/// Maps a level order to the cars already placed on it. It is rebuilt from scratch on every
	/// pass, so counts never carry over between passes.
	/// </summary>
	Dictionary<int, List<FriendCarMap>> dicoCarsOnLevel = new Dictionary<int, List<FriendCarMap>>();

	void Awake()
	{
		// Abonnement à l'évènement de flux des infos des amis
		SQ.API.GAME.OnGetFriendsProgressFinished += HandleOnGetFriendsProgressFinished;
	}

	void OnDestroy()
	{
		SQ.API.GAME.OnGetFriendsProgressFinished -= HandleOnGetFriendsProgressFinished;
		PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationFinished;
	}

	public void HideAll()
	{
		foreach (FriendCarMap friend in friendCars)
			friend.Hide();
	}

	public void RevealAll()
	{
		foreach (FriendCarMap friend in friendCars)
			friend.Reveal();
	}

	/// <summary>
	/// EVENT
	/// attendre l'event de fin de génération du niveau afin de pouvoir appeler la fonction qui
	/// repositionne les personnages dans le jeu
	/// </summary>
	void HandleOnGenerationFinished(string decorName, int decorID)
	{
		if (FB.IsLoggedIn)
		{
			SetFriendCarMapOnPosition();
		}
	}

	/// <summary>
	/// INIT ET MAJ: CHACUN QUAND LE NIVEAU EST GENERE, LES AMIS ASSOCIÉS SONT
	/// TROUVÉS ET RÉCUPÉRÉS. 
	/// LA MÉTHODE POSITIONNE CES JOUEURS SUR LEUR
	/// NIVEAU, EN PARTICULIER LES COPAINS SUR LE MÊME NIVEAU
	/// </summary>
	void HandleOnGetFriendsProgressFinished(ref JSONNode node)
	{
		RevealAll();
		// A slot that no friend of this response fills keeps no level, and is hidden and left
		// unplaced.
		foreach (FriendCarMap friend in friendCars)
			friend.levelReached = 0;

		// The map is reset before counting, so a repeated progress response does not add to the
		// previous counts.
		dicoCarsOnLevel = new Dictionary<int, List<FriendCarMap>>();
		JSONNode friendsNode = node["friends"];

		Debug.LogWarning("HandleOnGetFriendsProgressFinished");

		// remplissage des amis dans, pour chaque niveau
		// gestion du minimal nombre de voitures
		for (int i = 0; i < friendsNode.Count && i < friendCars.Length; i++)
		{
			// The cap only applies once a level already has a car. The first friend on any level
			// is always placed.
			if (dicoCarsOnLevel.ContainsKey(friendsNode[i]["level"]["order"].AsInt))
			{
				// On the player's own top level one slot is kept for the player. For example, with
				// maxCarPerLevel 3, only 2 friends fit there.
				int max = GameStatus.biggestLevel == friendsNode[i]["level"]["order"].AsInt ? maxCarPerLevel - 1 : maxCarPerLevel;
				Debug.LogError("LIMIT : " + max + " LevelTesting : " + friendsNode[i]["level"]["order"].AsInt + " dicoCount " + dicoCarsOnLevel[friendsNode[i]["level"]["order"].AsInt].Count);
				if (dicoCarsOnLevel[friendsNode[i]["level"]["order"].AsInt].Count >= max)
				{
					Debug.LogError("CONTINUE : " + dicoCarsOnLevel[friendsNode[i]["level"]["order"].AsInt].Count);
					continue;
				}
			}
			
			// Cars are indexed by the friend's position in the response. Skipped friends leave
			// their slot unfilled, and friends past the last of friendCars are not shown.
			friendCars[i].FBID = friendsNode[i]["facebookId"].Value;
			friendCars[i].levelReached = friendsNode[i]["level"]["order"].AsInt;
			friendCars[i].carChoosed = friendsNode[i]["car"]["label"].Value.ToUpper();
			friendCars[i].userName = friendsNode[i]["username"].Value.ToUpper();

			if (!dicoCarsOnLevel.ContainsKey(friendCars[i].levelReached))
			{
				dicoCarsOnLevel[friendCars[i].levelReached] = new List<FriendCarMap>();
			}

			dicoCarsOnLevel[friendCars[i].levelReached].Add(friendCars[i]);

			friendCars[i].gameObject.SetActive(true);

			// An empty name redraws the current car without switching it.
			friendCars[i].ChangeCarGFX(string.Empty); // string.Empty pour ne pas générer un changement de voiture
			friendCars[i].carGFX.AddComponent<PositionHD>();

			friendCars[i].RetrieveFacebookPicture(friendsNode[i]["facebookId"].Value);

			// The count includes this car, so the first car on a level gets 1.
			int tempNbSimilarCar = dicoCarsOnLevel[friendCars[i].levelReached].Count;

			// si on ne prend pas en compte le joueur car si on a atteint le niveau maximum
			if (friendCars[i].levelReached == GameStatus.biggestLevel)
				tempNbSimilarCar += 1;

			// Later cars on a level get lower depth and draw behind. For example, the third car on
			// the player's level counts 4, giving depth 6.
			friendCars[i].carGFX.GetComponent<UISprite>().depth = 10 - tempNbSimilarCar;

			// si dans le niveau actuellement en jeu, pour laisser les amis à leur place en former une série
			if (GameStatus.decorIDforNumLevel(friendCars[i].levelReached) == GameStatus.currentDecorLoadedID)
			{
				// The offset grows with the stack count. For example, count 2 with minimalOffset
				// 40 places the car at 80.
				friendCars[i].GoToPosition(tempNbSimilarCar * minimalOffset);
			}
			else
			{
				// Cars whose level is in another decor are hidden rather than moved.
				friendCars[i].gameObject.SetActive(false);
			}
		}
		foreach (FriendCarMap friend in friendCars)
			if (friend.levelReached == 0)
				friend.gameObject.SetActive(false);

		// pour changer le pseudo
		GameStatus.carHandler.MajName();

		// This adds another subscription on every progress response, so after several responses
		// the repositioning handler runs several times per generation.
		PartialLevelBuilder.OnGenerationFinished += HandleOnGenerationFinished;
	}

	/// <summary>
	/// Appeler quand le niveau est généré, afin de repositionner les personnages sur leur niveau
	/// </summary>
	public void SetFriendCarMapOnPosition()
	{
		// This rebuilds the stacking from the stored friend fields; the slots that the last
		// response left without a level (skipped by the per-level cap, or unfilled) stay hidden.
		dicoCarsOnLevel = new Dictionary<int, List<FriendCarMap>>();

		// remplissage des amis dans, pour chaque niveau
		// gestion du minimal nombre de voitures
		for (int i = 0; i < friendCars.Length; i++)
		{
			if (friendCars[i].levelReached == 0)
			{
				friendCars[i].gameObject.SetActive(false);
				continue;
			}
			if (!dicoCarsOnLevel.ContainsKey(friendCars[i].levelReached))
			{
				dicoCarsOnLevel[friendCars[i].levelReached] = new List<FriendCarMap>();
			}

			dicoCarsOnLevel[friendCars[i].levelReached].Add(friendCars[i]);

			friendCars[i].gameObject.SetActive(true);

			friendCars[i].ChangeCarGFX(string.Empty); // string.Empty pour ne pas générer un changement de voiture
			friendCars[i].carGFX.AddComponent<PositionHD>();

			friendCars[i].RetrieveFacebookPicture(friendCars[i].FBID);

			// nouveau compte le joueur pour mettre les similaires en backg
			int tempNbSimilarCar = dicoCarsOnLevel[friendCars[i].levelReached].Count;

			// si on ne prend pas en compte le joueur car si on a atteint le niveau maximum
			if (friendCars[i].levelReached == GameStatus.biggestLevel)
				tempNbSimilarCar += 1;

			friendCars[i].carGFX.GetComponent<UISprite>().depth = 10 - tempNbSimilarCar;

			// si dans le niveau actuellement en jeu, pour laisser les amis à leur place en former une série
			if (GameStatus.decorIDforNumLevel(friendCars[i].levelReached) == GameStatus.currentDecorLoadedID)
			{
				friendCars[i].GoToPosition(tempNbSimilarCar * minimalOffset);
			}
			else
			{
				friendCars[i].gameObject.SetActive(false);
			}
		}
	}

	public void testFriendProgress(JSONNode node)
	{
		HandleOnGetFriendsProgressFinished(ref node);
	}
}
