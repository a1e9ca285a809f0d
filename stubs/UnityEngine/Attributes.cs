// Stand-in for Unity's script attributes: SerializeField (Instantiate copies the field), the others are markers only. Not Unity's code.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The name is ignored here; Unity lists the script under it in the Add Component menu.
		/// </summary>
		public AddComponentMenu(string menuName) { }
	}
}
