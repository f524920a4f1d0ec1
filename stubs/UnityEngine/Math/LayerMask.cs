// Stand-in for the Unity engine's LayerMask: the fixed table of layer names (Unity's built-in ones and the game's own).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> sLayers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "IgnoreRaycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
			{ "Ground", 9 },
			{ "Hero", 10 },
		};

		public static int NameToLayer(string layerName)
		{
			int layer;
			if (layerName != null && sLayers.TryGetValue(layerName, out layer))
			{
				return layer;
			}
			return -1;
		}
	}
}
