/*
 * Serializable record holding a fish AI component, its renderer and an integer z.
 */
using System;
using UnityEngine;


namespace jalmebex.earth
{
	[Serializable]
	public class FishLink
	{
		public AISimpleFish ai;

		public Renderer fish;

		public int z;
	}
}
