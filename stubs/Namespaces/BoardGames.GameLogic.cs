// Stand-in for the BoardGames.GameLogic namespace, which src imports and uses nothing from, for running the game outside Unity.
namespace BoardGames.GameLogic
{
	internal static class Placeholder { }
}
