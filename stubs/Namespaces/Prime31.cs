// Stand-in for the Prime31 namespace, which src imports and uses nothing from, for running the game outside Unity.
namespace Prime31
{
	internal static class Placeholder { }
}
