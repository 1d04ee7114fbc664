// Stand-in for Unity's script attributes (UnityEngine), for running the game outside Unity.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	// AddComponent adds the required components first (as in Unity).
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
