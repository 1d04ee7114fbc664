// Stand-in for the FullInspector namespace, which src imports and uses nothing from, for running the game outside Unity.
namespace FullInspector
{
	internal static class Placeholder { }
}
