// Stand-in for the AssetBundles namespace, which src imports and uses nothing from, for running the game outside Unity.
namespace AssetBundles
{
	internal static class Placeholder { }
}
