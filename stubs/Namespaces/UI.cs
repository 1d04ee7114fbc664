// Stand-in for the UI namespace, which src imports and uses nothing from, for running the game outside Unity.
namespace UI
{
	internal static class Placeholder { }
}
