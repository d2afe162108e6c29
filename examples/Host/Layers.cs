using UnityEngine;

namespace EarthVR.Host
{
	/// <summary>The project's layer names, as Unity's tag manager holds them.</summary>
	public static class Layers
	{
		public const int Interactive = 8, Zones = 9, PlayerRig = 10, GameMenu = 11, EnviroCollision = 12;

		public static void Name()
		{
			LayerMask.SetLayerName(Interactive, "Interactive");
			LayerMask.SetLayerName(Zones, "Zones");
			LayerMask.SetLayerName(PlayerRig, "PlayerRig");
			LayerMask.SetLayerName(GameMenu, "GameMenu");
			LayerMask.SetLayerName(EnviroCollision, "EnviroCollision");
		}
	}
}
