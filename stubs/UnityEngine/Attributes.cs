// Stand-in for Unity's script attributes (HideInInspector, AddComponentMenu, SerializeField): markers only.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// menuName is ignored here; Unity keeps it as the component's path in the Add Component
		/// menu.
		/// </summary>
		public AddComponentMenu(string menuName)
		{
		}
	}
}
