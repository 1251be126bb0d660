// Stand-in for Risk of Rain 2's content and game services: content packs, language table, console
// and convars, run, stage, local users, camera rig, effects, camera shakes, buffs, skills and the
// game's own assets served by LegacyResourcesAPI. Effects, shakes, buffs, money and console
// commands are printed as they happen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
	public class UnlockableDef : ScriptableObject { }

	public class BuffDef : ScriptableObject
	{
		public Sprite iconSprite;
		public Color buffColor;
		public bool canStack;
		public bool isDebuff;
	}

	public class SurvivorDef : ScriptableObject
	{
		public string cachedName;
		public GameObject bodyPrefab;
		public GameObject displayPrefab;
		public UnlockableDef unlockableDef;
		public string displayNameToken;
		public string descriptionToken;
		public string outroFlavorToken;
		public string mainEndingEscapeFailureFlavorToken;
		public Color primaryColor;
		public float desiredSortPosition;
	}

	public class SkinDef : ScriptableObject
	{
		public string nameToken;
		public Sprite icon;
		public GameObject rootObject;
		public CharacterModel.RendererInfo[] rendererInfos;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class ChildLocator : MonoBehaviour
	{
		[Serializable]
		public struct NameTransformPair { public string name; public Transform transform; }
		public NameTransformPair[] transformPairs = new NameTransformPair[0];
		public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
	}

	public static class RoR2Content
	{
		public static class Buffs
		{
			public static BuffDef ArmorBoost = Make("bdArmorBoost", false);
			public static BuffDef Slow50 = Make("bdSlow50", true);
			public static BuffDef Slow60 = Make("bdSlow60", true);
			public static BuffDef Slow80 = Make("bdSlow80", true);
			public static BuffDef ClayGoo = Make("bdClayGoo", true);
			public static BuffDef OnFire = Make("bdOnFire", true);
			public static BuffDef Warbanner = Make("bdWarbanner", false);
			private static BuffDef Make(string name, bool debuff) =>
				new BuffDef { name = name, isDebuff = debuff, iconSprite = new Sprite { name = "tex" + name } };
		}
	}

	public static class Util
	{
		public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
			forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward) : Quaternion.identity;
		public static bool CheckRoll(float percentChance) => UnityEngine.Random.value * 100f < percentChance;
	}

	/// <summary>
	/// The game's assets by path or address. The last part of the path names the asset: the game
	/// prefabs the plugin clones or reads are built here, any other art path gets a blank placeholder.
	/// </summary>
	public static class LegacyResourcesAPI
	{
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			// Only the last path segment names the asset here, so two paths ending in the same
			// name share one cached object, whereas the game loads each path's own asset.
			var key = path.Split('/').Last().Replace(".prefab", "").Replace(".asset", "");
			if (!cache.TryGetValue(key + typeof(T).Name, out var asset))
				cache[key + typeof(T).Name] = asset = Stubs.GameAssets.Make(key, typeof(T));
			return asset as T;
		}
	}

	public class Language
	{
		internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>
		{
			["KEYWORD_STUNNING"] = "<style=cKeywordName>Stunning</style><style=cSub>Interrupts the target.</style>",
		};
		public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
	}

	public class Run : MonoBehaviour
	{
		public static Run instance;
		private void Awake() => instance = this;
	}

	public class Stage : MonoBehaviour
	{
		public static Stage instance;
		private void Awake() => instance = this;
	}

	public class NetworkUser : MonoBehaviour
	{
		private static readonly List<NetworkUser> local = new List<NetworkUser>();
		public static readonly ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList = local.AsReadOnly();
		public CharacterMaster master;
		public string userName = "Player";
		private void Awake() => local.Add(this);
		private void OnDestroy() => local.Remove(this);
	}

	public class CameraRigController : MonoBehaviour
	{
		private static readonly List<CameraRigController> all = new List<CameraRigController>();
		public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = all.AsReadOnly();
		public Camera sceneCam;
		public GameObject target;
		private void Awake() => all.Add(this);
		private void OnDestroy() => all.Remove(this);

		/// <summary>Sits behind the target's camera pivot, looking along its aim.</summary>
		private void LateUpdate()
		{
			if (!target || !sceneCam) return;
			var ctp = target.GetComponent<CameraTargetParams>();
			var input = target.GetComponent<InputBankTest>();
			var pivot = ctp && ctp.cameraPivotTransform ? ctp.cameraPivotTransform.position : target.transform.position;
			var look = Quaternion.LookRotation(input ? input.aimDirection : target.transform.forward);
			var ideal = ctp && ctp.cameraParams ? ctp.cameraParams.data.idealLocalCameraPos.value : new Vector3(0, 0, -10);
			var offset = ctp && ctp.cameraParams ? ctp.cameraParams.data.pivotVerticalOffset.value : 0f;
			sceneCam.transform.position = pivot + Vector3.up * offset + look * ideal;
			sceneCam.transform.rotation = look;
		}
	}

	public class CameraTargetParams : MonoBehaviour
	{
		public CharacterCameraParams cameraParams;
		public Transform cameraPivotTransform;
	}

	public class CharacterCameraParams : ScriptableObject
	{
		public CharacterCameraParamsData data;
	}

	public struct CharacterCameraParamsData
	{
		public BlendableVector3 idealLocalCameraPos;
		public BlendableFloat pivotVerticalOffset;
	}

	public struct BlendableVector3
	{
		public Vector3 value;
		public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v };
	}

	public struct BlendableFloat
	{
		public float value;
		public static implicit operator BlendableFloat(float v) => new BlendableFloat { value = v };
	}

	public class EffectData
	{
		public Vector3 origin;
		public Quaternion rotation = Quaternion.identity;
		public float scale = 1f;
	}

	public static class EffectManager
	{
		/// <summary>
		/// This stub only prints the effect and ignores transmit; nothing is instantiated, unlike
		/// RoR2, which spawns the effect prefab.
		/// </summary>
		public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
			Stubs.Game.Print($"effect {effectPrefab.name} at {effectData.origin} scale {effectData.scale}");
	}

	public struct Wave { public float amplitude, frequency, cycleOffset; }

	public class ShakeEmitter : MonoBehaviour
	{
		/// <summary>
		/// No camera is shaken here. The emitter carries no wave and only prints its message, then
		/// removes itself after duration, unlike RoR2, whose emitter shakes cameras within radius.
		/// </summary>
		public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
		{
			Stubs.Game.Print($"camera shake {wave.amplitude} for {duration}s within {radius} at {position}");
			var go = new GameObject("ShakeEmitter");
			go.transform.position = position;
			Object.Destroy(go, duration);
			return go.AddComponent<ShakeEmitter>();
		}
	}

	public abstract class BaseConVar
	{
		public string name;
		public abstract string GetString();
		public abstract void SetString(string value);
	}

	public class Console : MonoBehaviour
	{
		private class FloatConVar : BaseConVar
		{
			public string value;
			public override string GetString() => value;
			public override void SetString(string v) => value = v;
		}

		public static Console instance;
		private readonly List<BaseConVar> convars = new List<BaseConVar>
		{
			new FloatConVar { name = "volume_master", value = "100" },
			new FloatConVar { name = "volume_sfx", value = "100" },
		};

		private void Awake() => instance = this;

		public BaseConVar FindConVar(string name) => convars.FirstOrDefault(c => c.name == name);

		/// <summary>Runs "name [value]" for a convar; any other command is printed as sent.</summary>
		public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
		{
			var words = cmd.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var who = sender ? sender.userName : "server";
			var cv = words.Length > 0 ? FindConVar(words[0]) : null;
			if (cv != null && words.Length > 1) cv.SetString(words[1]);
			Stubs.Game.Print(cv != null ? $"console ({who}): {cv.name} = {cv.GetString()}" : $"console ({who}): {cmd}");
		}
	}
}

namespace RoR2.ContentManagement
{
	public class NamedAssetCollection<T> : IEnumerable<T>
	{
		private readonly List<T> items = new List<T>();
		public void Add(T[] assets) => items.AddRange(assets);
		public int Length => items.Count;
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
	}

	public class ContentPack
	{
		public string identifier;
		public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
		public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
		public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
		public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
		public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
		public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
		public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
		public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
		public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();

		public static void Copy(ContentPack src, ContentPack dest)
		{
			dest.identifier = src.identifier;
			foreach (var f in typeof(ContentPack).GetFields().Where(f => f.FieldType.IsGenericType))
				f.FieldType.GetMethod("Add").Invoke(f.GetValue(dest), new[] { ToArray(f.GetValue(src)) });
		}

		private static object ToArray(object collection)
		{
			var items = ((IEnumerable)collection).Cast<object>().ToArray();
			var type = collection.GetType().GetGenericArguments()[0];
			var array = Array.CreateInstance(type, items.Length);
			Array.Copy(items, array, items.Length);
			return array;
		}
	}

	public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
	public class GetContentPackAsyncArgs { public ContentPack output = new ContentPack(); public void ReportProgress(float progress) { } }
	public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }

	public interface IContentPackProvider
	{
		string identifier { get; }
		IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
		IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
		IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
	}

	public static class ContentManager
	{
		public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
		public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
		public static event CollectContentPackProvidersDelegate collectContentPackProviders;

		private static readonly List<ContentPack> loaded = new List<ContentPack>();
		public static IReadOnlyList<ContentPack> allLoadedContentPacks => loaded;

		/// <summary>Host side: asks every provider for its pack, as the game does while loading.</summary>
		public static void LoadContent()
		{
			var providers = new List<IContentPackProvider>();
			collectContentPackProviders?.Invoke(providers.Add);
			foreach (var p in providers)
			{
				var output = new GetContentPackAsyncArgs();
				Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
				Drain(p.GenerateContentPackAsync(output));
				Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
				loaded.Add(output.output);
			}
		}

		private static void Drain(IEnumerator e) { while (e.MoveNext()) { } }
	}
}
