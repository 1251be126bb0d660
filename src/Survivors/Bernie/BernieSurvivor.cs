using BernieMod.Modules.Characters;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using BernieMod.Modules;
using EntityStates;
using BernieMod.Survivors.Bernie.SkillStates;

namespace BernieMod.Survivors.Bernie
{
	public class BernieSurvivor : SurvivorBase<BernieSurvivor>
	{
		//used when building your character using the prefab builder. keep this in mind when naming prefabs in unity
		public const string BERNIE_PREFIX = "SYTEZO_BERNIE_";

		public override string assetBundleName => "berniebundle"; //name of yourawesome asset bundle

		public override string bodyName => "BernieBody"; //name of the prefab you make in unity for your character's body, usually [Character]Body

		public override string masterName => "BernieMonsterMaster"; //name of the prefab you make in unity for your character's master, usually [Character]Monster, clone commandomonster incase you havent made one

		public override string modelPrefabName => "mdlBernie"; //name of the prefab you make in unity for your character's model, usually CHAR_[Character] not case sensitive

		public override string displayPrefabName => "BernieDisplay"; //name of the prefab for the character to be displayed in the character select and on the results screen, usually [Character]Display

		public override string survivorTokenPrefix => BERNIE_PREFIX; //the prefix your character's language tokens will use, usually BODY_[CHARACTER]_ not case sensitive

		/// <summary>
		/// The 20 armor matches the "+20 armor" promised in the passive text.
		/// </summary>
		public override BodyInfo bodyInfo => new BodyInfo
		{
			bodyName = bodyName,
			bodyNameToken = BERNIE_PREFIX + "NAME",
			subtitleNameToken = BERNIE_PREFIX + "SUBTITLE",

			characterPortrait = assetBundle.LoadAsset<Texture>("texBernieIcon"),
			bodyColor = bodyColor,
			sortPosition = 100,

			crosshair = Modules.Asset.LoadCrosshair("Standard"),
			podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

			maxHealth = 160f,
			healthRegen = 2f,
			armor = 20f,

			jumpCount = 2,

			moveSpeed = 7f,
			jumpPower = 15f,

			aimOriginPosition = new Vector3(0f, 1.4f, 0f),
			cameraPivotPosition = new Vector3(0f, 1.3f, 0f),
			cameraParamsVerticalOffset = 1.2f,
			cameraParamsDepth = -13f
		};

		/// <summary>
		/// These names must match the keys made by AddChildLocator. A transform with a MeshRenderer
		/// gets "Mesh" appended, so a transform named "ArmMesh" is found as "ArmMeshMesh".
		/// </summary>
		public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
		{
			new CustomRendererInfo
			{
				childName = "ChassisMesh"
			},
			new CustomRendererInfo
			{
				childName = "BodyMesh"
			},
			new CustomRendererInfo
			{
				childName = "HeadMesh"
			},
			new CustomRendererInfo
			{
				childName = "MittensMesh"
			},
			new CustomRendererInfo
			{
				childName = "ArmMeshMesh"
			},
			new CustomRendererInfo
			{
				childName = "ArmMittenMesh"
			}
		};

		//DONT CHANGE THIS YET
		public override UnlockableDef characterUnlockableDef => null;

		/// <summary>Named anchors added to the child locator alongside the mesh children.</summary>
		public static readonly string[] locatorNames = { "MainHurtbox", "MuzzleMitten", "MuzzleDish", "Exhaust" };

		public override ItemDisplaysBase itemDisplays => null;

		public override AssetBundle assetBundle { get; protected set; }

		public override GameObject bodyPrefab { get; protected set; }

		public override CharacterBody prefabCharacterBody { get; protected set; }

		public override GameObject characterModelObject { get; protected set; }

		public override CharacterModel prefabCharacterModel { get; protected set; }

		public override GameObject displayPrefab { get; protected set; }

		/// <summary>
		/// One ChildLocator that holds every mesh child (named with a "Mesh" suffix) and the named anchors.
		/// </summary>
		public static void AddChildLocator(GameObject model)
		{
			// An existing locator is kept as it is, and no mesh or anchor entries are added to it.
			if (model.GetComponent<ChildLocator>()) return;

			var pairs = new System.Collections.Generic.List<ChildLocator.NameTransformPair>();
			// Includes inactive children.
			foreach (var t in model.GetComponentsInChildren<Transform>(true))
			{
				// The mesh check comes first. An anchor named in locatorNames that also has a
				// MeshRenderer is registered with the "Mesh" suffix.
				if (t.GetComponent<MeshRenderer>())
					pairs.Add(new ChildLocator.NameTransformPair { name = t.name + "Mesh", transform = t });
				else if (Array.IndexOf(locatorNames, t.name) >= 0)
					pairs.Add(new ChildLocator.NameTransformPair { name = t.name, transform = t });
			}
			model.AddComponent<ChildLocator>().transformPairs = pairs.ToArray();
		}

		protected override void InitializeCharacterBodyPrefab()
		{
			var model = assetBundle.LoadAsset<GameObject>(modelPrefabName);
			AddChildLocator(model);
			if (!model.GetComponent<Components.BernieAnimator>()) model.AddComponent<Components.BernieAnimator>();

			base.InitializeCharacterBodyPrefab();
		}

		protected override void InitializeDisplayPrefab()
		{
			// The display prefab gets its own locator, animator, renderer infos and skin.
			displayPrefab = assetBundle.LoadAsset<GameObject>(displayPrefabName);
			AddChildLocator(displayPrefab);
			if (!displayPrefab.GetComponent<Components.BernieAnimator>())
				displayPrefab.AddComponent<Components.BernieAnimator>();

			var display = displayPrefab.GetComponent<CharacterModel>();
			if (!display) display = displayPrefab.AddComponent<CharacterModel>();

			var renderers = new System.Collections.Generic.List<CharacterModel.RendererInfo>();
			foreach (var renderer in displayPrefab.GetComponentsInChildren<MeshRenderer>(true))
				renderers.Add(new CharacterModel.RendererInfo
				{
					renderer = renderer,
					defaultMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On
				});
			// The skin below is built from these renderer infos, so they must be set first.
			display.baseRendererInfos = renderers.ToArray();

			Asset.ConvertAllRenderersToHopooShader(displayPrefab);

			var skinController = displayPrefab.GetComponent<ModelSkinController>();
			if (!skinController) skinController = displayPrefab.AddComponent<ModelSkinController>();
			skinController.skins = new[]
			{
				Skins.CreateSkinDef("DEFAULT_SKIN", assetBundle.LoadAsset<Sprite>("texMainSkin"), display.baseRendererInfos, displayPrefab)
			};
		}

		/// <summary>
		/// States are registered before the skill defs that reference them. Skins are created after
		/// skills, and hooks come last.
		/// </summary>
		public override void InitializeCharacter()
		{
			base.InitializeCharacter();

			BernieConfig.Init();
			BernieStates.Init();
			BernieTokens.Init();
			BernieAssets.Init(assetBundle);
			BernieBuffs.Init(assetBundle);
			InitializeEntityStateMachines();
			InitializeSkills();
			InitializeSkins();
			InitializeCharacterMaster();

			AdditionalBodySetup();

			BernieHooks.Init();
			BernieDevTools.Init();
		}

		private void AdditionalBodySetup()
		{
			// These components are added only after the base body prefab exists.
			bodyPrefab.AddComponent<Components.BundledUpComponent>();
			bodyPrefab.AddComponent<Components.BernieVoiceComponent>();
			bodyPrefab.AddComponent<Components.BernieThrusterComponent>();
			var setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
			// Backs the passive's "cannot be frozen". A body without SetStateOnHurt is left
			// unchanged.
			if (setStateOnHurt) setStateOnHurt.canBeFrozen = false;
		}

		/// <summary>
		/// The machine names must match each skill's activationStateMachineName. The primary runs
		/// on "Weapon". Tax the Rich and I Am Once Again Asking share "Weapon2", so only one of
		/// them is active at a time.
		/// </summary>
		public override void InitializeEntityStateMachines()
		{
			//clear existing state machines from your cloned commando body
			Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);

			//the main "Body" state machine has some special properties
			Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(BernieMain), typeof(SpawnTeleporterState));

			Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
			Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
		}

		public override void InitializeSkills()
		{
			//remove the genericskills from the commando body we cloned
			Skills.ClearGenericSkills(bodyPrefab);

			//passive
			bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
			{
				enabled = true,
				skillNameToken = BERNIE_PREFIX + "PASSIVE_NAME",
				skillDescriptionToken = BERNIE_PREFIX + "PASSIVE_DESCRIPTION",
				icon = assetBundle.LoadAsset<Sprite>("texPassiveIcon")
			};

			//primary
			Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
			var mittenSkillDef = Skills.CreateSkillDef(new SkillDefInfo(
				"BernieMittenVolley",
				BERNIE_PREFIX + "PRIMARY_MITTEN_NAME",
				BERNIE_PREFIX + "PRIMARY_MITTEN_DESCRIPTION",
				assetBundle.LoadAsset<Sprite>("texPrimaryIcon"),
				new SerializableEntityStateType(typeof(SkillStates.MittenVolley)),
				"Weapon",
				false));

			//add the primary skilldef to a SkillFamily
			Skills.AddPrimarySkills(bodyPrefab, mittenSkillDef);

			//secondary
			Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

			//here is a basic skill def with all fields accounted for
			var taxSkillDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "BernieTaxTheRich",
				skillNameToken = BERNIE_PREFIX + "SECONDARY_TAX_NAME",
				skillDescriptionToken = BERNIE_PREFIX + "SECONDARY_TAX_DESCRIPTION",
				skillIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon"),

				activationState = new SerializableEntityStateType(typeof(TaxTheRich)),
				activationStateMachineName = "Weapon2",
				interruptPriority = InterruptPriority.Skill,

				baseRechargeInterval = 6f,
				baseMaxStock = 1,

				beginSkillCooldownOnSkillEnd = true,

				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = true,
			});

			//add the secondary skilldef to a SkillFamily
			Skills.AddSecondarySkills(bodyPrefab, taxSkillDef);

			//utility
			Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
			// This runs on "Body", so the dash replaces BernieMain while active and the thruster
			// jump logic does not run during it.
			var feelSkillDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "BernieFeelTheBern",
				skillNameToken = BERNIE_PREFIX + "UTILITY_BERN_NAME",
				skillDescriptionToken = BERNIE_PREFIX + "UTILITY_BERN_DESCRIPTION",
				skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon"),

				activationState = new SerializableEntityStateType(typeof(FeelTheBern)),
				activationStateMachineName = "Body",
				interruptPriority = InterruptPriority.PrioritySkill,

				baseRechargeInterval = 7f,
				baseMaxStock = 1,

				isCombatSkill = false,
				forceSprintDuringState = true,
				mustKeyPress = true,
			});

			//add the utility skilldef to a SkillFamily
			Skills.AddUtilitySkills(bodyPrefab, feelSkillDef);

			//special
			Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
			// This shares "Weapon2" with Tax the Rich.
			var askSkillDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = "BernieOnceAgainAsking",
				skillNameToken = BERNIE_PREFIX + "SPECIAL_ASK_NAME",
				skillDescriptionToken = BERNIE_PREFIX + "SPECIAL_ASK_DESCRIPTION",
				keywordTokens = new string[] { "KEYWORD_STUNNING", "KEYWORD_SOLIDARITY" },
				skillIcon = assetBundle.LoadAsset<Sprite>("texSpecialIcon"),

				activationState = new SerializableEntityStateType(typeof(OnceAgainAsking)),
				activationStateMachineName = "Weapon2",
				interruptPriority = InterruptPriority.PrioritySkill,

				baseRechargeInterval = 16f,
				baseMaxStock = 1,

				isCombatSkill = true,
				mustKeyPress = true,
				cancelSprintingOnActivation = true,
			});

			//add the special skilldef to a SkillFamily
			Skills.AddSpecialSkills(bodyPrefab, askSkillDef);
		}

		public override void InitializeSkins()
		{
			// The controller goes on the body's model object.
			ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();

			SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
				assetBundle.LoadAsset<Sprite>("texMainSkin"),
				prefabCharacterModel.baseRendererInfos,
				prefabCharacterModel.gameObject);

			skinController.skins = new SkinDef[] { defaultSkin };
		}

		//Character Master is what governs the AI of your character when it is not controlled by a player (artifact of vengeance, goobo)
		public override void InitializeCharacterMaster()
		{
			// The AI-controlled master is cloned from Commando's.
			Modules.Prefabs.CloneDopplegangerMaster(bodyPrefab, masterName, "Commando");
		}

		public static readonly Color bodyColor = new Color(0.47f, 0.42f, 0.3f);//corduroy
	}
}
