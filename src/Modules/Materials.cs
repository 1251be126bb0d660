using RoR2;
using UnityEngine;

namespace BernieMod.Modules
{
	internal static class Materials
	{
		private static Shader hotpoo => LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

		/// <summary>
		/// Puts the material on the game's standard shader, keeping its main texture. A null material
		/// is returned as it is.
		/// </summary>
		internal static Material ConvertDefaultShaderToHopoo(Material material)
		{
			if (!material) return material;
			Texture texture = material.GetTexture("_MainTex");
			material.shader = hotpoo;
			material.SetTexture("_MainTex", texture);
			return material;
		}
	}
}
