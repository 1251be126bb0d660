using RoR2;
using UnityEngine;

namespace BernieMod.Modules.Characters
{
	/// <summary>
	/// A character built from Commando's body, with its model, stats and skills. Initialize loads
	/// the asset bundle, then runs InitializeCharacter.
	/// </summary>
	public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
	{
		public abstract string assetBundleName { get; }
		public abstract string bodyName { get; }
		public abstract string masterName { get; }
		public abstract string modelPrefabName { get; }

		public abstract BodyInfo bodyInfo { get; }
		public abstract CustomRendererInfo[] customRendererInfos { get; }
		public abstract ItemDisplaysBase itemDisplays { get; }

		public abstract AssetBundle assetBundle { get; protected set; }
		public abstract GameObject bodyPrefab { get; protected set; }
		public abstract CharacterBody prefabCharacterBody { get; protected set; }
		public abstract GameObject characterModelObject { get; protected set; }
		public abstract CharacterModel prefabCharacterModel { get; protected set; }

		public virtual void Initialize()
		{
			assetBundle = Asset.LoadAssetBundle(assetBundleName);
			InitializeCharacter();
		}

		public virtual void InitializeCharacter()
		{
			InitializeCharacterBodyPrefab();
		}

		/// <summary>The body prefab, and its model from the bundle set up with the renderer infos.</summary>
		protected virtual void InitializeCharacterBodyPrefab()
		{
			bodyPrefab = Prefabs.CreateBodyPrefab(assetBundle.LoadAsset<GameObject>(modelPrefabName), bodyInfo);
			prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
			prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
			characterModelObject = prefabCharacterModel.gameObject;
		}

		public abstract void InitializeEntityStateMachines();
		public abstract void InitializeSkills();
		public abstract void InitializeSkins();
		public abstract void InitializeCharacterMaster();
	}

	/// <summary>The values a body prefab is made with.</summary>
	public class BodyInfo
	{
		public string bodyName;
		public string bodyNameToken;
		public string subtitleNameToken;

		public Texture characterPortrait;
		public Color bodyColor;
		public int sortPosition;

		public GameObject crosshair;
		public GameObject podPrefab;

		public float maxHealth;
		public float healthRegen;
		public float armor;

		public int jumpCount;

		public float moveSpeed;
		public float jumpPower;

		public Vector3 aimOriginPosition;
		public Vector3 cameraPivotPosition;
		public float cameraParamsVerticalOffset;
		public float cameraParamsDepth;
	}

	/// <summary>A renderer of the model, by its child locator name.</summary>
	public class CustomRendererInfo
	{
		public string childName;
	}

	/// <summary>Item displays for a character's model. Bernie has none.</summary>
	public abstract class ItemDisplaysBase
	{
	}
}
