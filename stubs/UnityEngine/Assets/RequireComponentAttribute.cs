// Stand-in for the Unity engine's RequireComponent attribute: names the components a MonoBehaviour needs beside it.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponentAttribute : Attribute
	{
		public Type m_Type0;

		public RequireComponentAttribute(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
