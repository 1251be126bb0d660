using System.IO;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace BernieMod.Modules
{
	internal static class Asset
	{
		/// <summary>
		/// Loads the bundle file of that name from the folder the plugin DLL is in. Returns null,
		/// after logging, when the file is missing.
		/// </summary>
		internal static AssetBundle LoadAssetBundle(string bundleName)
		{
			string path = Path.Combine(Path.GetDirectoryName(BerniePlugin.instance.Info.Location), bundleName);
			AssetBundle bundle = AssetBundle.LoadFromFile(path);
			if (!bundle)
			{
				Log.Error("could not load asset bundle " + path);
			}
			return bundle;
		}

		/// <summary>The game's crosshair prefab, e.g. "Standard" gives StandardCrosshair.</summary>
		internal static GameObject LoadCrosshair(string crosshairName)
		{
			return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
		}

		/// <summary>
		/// A bundle prefab made ready to be a projectile's ghost: it gets the ghost controller
		/// that makes it follow the projectile, and the game's shader.
		/// </summary>
		internal static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
		{
			GameObject ghostPrefab = assetBundle.LoadAsset<GameObject>(ghostName);
			if (!ghostPrefab.GetComponent<ProjectileGhostController>())
			{
				ghostPrefab.AddComponent<ProjectileGhostController>();
			}
			ConvertAllRenderersToHopooShader(ghostPrefab);
			return ghostPrefab;
		}

		/// <summary>Every renderer under the object, inactive ones included, gets the game's shader.</summary>
		internal static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
		{
			if (!objectToConvert) return;
			foreach (Renderer renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
			{
				renderer.sharedMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial);
			}
		}
	}
}
