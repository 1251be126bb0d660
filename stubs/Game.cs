// Stand-in for the game itself, the host's side: its own assets (Commando's body and monster
// master, a few enemies, the grenade projectiles, the fire trail, the golem tracer, buff defs and a
// blank placeholder for any other art), booting with the plugin, starting a run with a camera,
// spawning characters and the player, and pressing their buttons. Everything it does is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using EntityStates;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs
{
	public static class Game
	{
		public static readonly List<string> log = new List<string>();
		public static bool quiet;

		public static void Print(string line)
		{
			log.Add(line);
			if (!quiet) System.Console.WriteLine($"[{Time.time,6:0.00}] {line}");
		}

		/// <summary>Starts the game: its console, then the plugins of the DLL, then their content.</summary>
		public static List<BepInEx.BaseUnityPlugin> Boot(string pluginDll)
		{
			var console = new GameObject("Console");
			Object.DontDestroyOnLoad(console);
			console.AddComponent<RoR2.Console>();
			var plugins = BepInEx.Bootstrap.Chainloader.LoadPlugins(pluginDll);
			ContentManager.LoadContent();
			return plugins;
		}

		public static IEnumerable<SurvivorDef> Survivors => ContentManager.allLoadedContentPacks.SelectMany(p => p.survivorDefs);

		/// <summary>A new run on a flat stage, with a camera; what the last run left is destroyed.</summary>
		public static void StartRun()
		{
			Engine.Clear();
			Engine.Frame();
			var run = new GameObject("Run");
			run.AddComponent<Run>();
			run.AddComponent<Stage>();
			run.AddComponent<ProjectileManager>();
			var cam = new GameObject("Camera");
			cam.AddComponent<CameraRigController>().sceneCam = cam.AddComponent<Camera>();
		}

		/// <summary>The survivor's body as the first local player, with its master and network user.</summary>
		public static CharacterBody SpawnPlayer(SurvivorDef survivor, Vector3 position)
		{
			var go = new GameObject("PlayerMaster");
			var master = go.AddComponent<CharacterMaster>();
			master.bodyPrefab = survivor.bodyPrefab;
			master.teamIndex = TeamIndex.Player;
			go.AddComponent<NetworkUser>().master = master;
			var body = master.SpawnBody(position, Quaternion.identity);
			CameraRigController.readOnlyInstancesList[0].target = body.gameObject;
			Print($"{body.name} spawns as the player at {position}");
			return body;
		}

		public static GameObject FindMaster(string masterName) =>
			ContentManager.allLoadedContentPacks.SelectMany(p => p.masterPrefabs).FirstOrDefault(m => m.name == masterName)
			?? (GameAssets.bodies.Keys.Any(b => GameAssets.MasterName(b) == masterName) ? LegacyResourcesAPI.Load<GameObject>(masterName) : null);

		/// <summary>A character from its master prefab: an enemy by default, else of the team given.</summary>
		public static CharacterBody Spawn(string masterName, Vector3 position, TeamIndex team = TeamIndex.Monster, bool elite = false, bool boss = false)
		{
			var prefab = FindMaster(masterName);
			if (!prefab) return null;
			var master = Object.Instantiate(prefab);
			master.name = masterName;
			var cm = master.GetComponent<CharacterMaster>();
			cm.teamIndex = team;
			cm.isBoss = boss;
			var body = cm.SpawnBody(position, Quaternion.identity);
			// Only the flag is set here; the game makes a body elite through an elite equipment
			// and its buff, which this body does not get.
			body.isElite = elite;
			Print($"{body.name} spawns at {position} on team {team}{(elite ? ", elite" : "")}{(boss ? ", boss" : "")}");
			return body;
		}

		public static BuffDef FindBuff(string buffName) =>
			typeof(RoR2Content.Buffs).GetFields().Select(f => (BuffDef)f.GetValue(null))
				.Concat(ContentManager.allLoadedContentPacks.SelectMany(p => p.buffDefs))
				.FirstOrDefault(b => string.Equals(b.name, buffName, StringComparison.OrdinalIgnoreCase) || string.Equals(b.name, "bd" + buffName, StringComparison.OrdinalIgnoreCase));

		public static readonly string[] Buttons = { "primary", "secondary", "utility", "special", "jump" };

		/// <summary>Holds or releases a button (primary, secondary, utility, special, jump).</summary>
		public static void Hold(CharacterBody body, string button, bool down) => body.inputBank.held[Array.IndexOf(Buttons, button)] = down;

		/// <summary>Presses a button for one fixed step.</summary>
		public static void Tap(CharacterBody body, string button) => body.inputBank.tapped[Array.IndexOf(Buttons, button)] = true;
	}

	internal static class GameAssets
	{
		internal static readonly Dictionary<string, (float health, float armor, float damage)> bodies = new Dictionary<string, (float, float, float)>
		{
			["CommandoBody"] = (110f, 0f, 12f),
			["LemurianBody"] = (80f, 0f, 11f),
			["BeetleBody"] = (80f, 0f, 12f),
			["GolemBody"] = (480f, 0f, 20f),
		};

		internal static string MasterName(string bodyName) => bodyName == "CommandoBody" ? "CommandoMonsterMaster" : bodyName.Replace("Body", "Master");

		internal static Object Make(string key, Type type)
		{
			if (type == typeof(BuffDef)) return Game.FindBuff(key);
			if (type == typeof(Shader)) return Shader.Find(key);
			if (type != typeof(GameObject)) return null;
			if (bodies.TryGetValue(key, out var stats)) return Body(key, stats.health, stats.armor, stats.damage);
			var bodyName = bodies.Keys.FirstOrDefault(b => MasterName(b) == key);
			if (bodyName != null)
			{
				var master = Engine.NewAsset(key);
				master.AddComponent<CharacterMaster>().bodyPrefab = LegacyResourcesAPI.Load<GameObject>(bodyName);
				return master;
			}
			// Any other key gives a blank GameObject named after it, with none of the components
			// or art of the game's asset.
			var go = Engine.NewAsset(key);
			switch (key)
			{
				case "ToolbotGrenadeLauncherProjectile":
				case "CommandoGrenadeProjectile":
					go.AddComponent<ProjectileController>().ghostPrefab = Engine.NewAsset(key + "Ghost");
					go.GetComponent<ProjectileController>().ghostPrefab.AddComponent<ProjectileGhostController>();
					go.AddComponent<ProjectileDamage>();
					go.AddComponent<TeamFilter>();
					go.AddComponent<Rigidbody>();
					go.AddComponent<ProjectileSimple>();
					go.AddComponent<AntiGravityForce>();
					go.AddComponent<ProjectileImpactExplosion>().blastRadius = 3f;
					break;
				case "FireTrail":
					go.AddComponent<DamageTrail>();
					break;
				case "TracerGolem":
					Child(go, "Line").AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("matTracerGolem"));
					break;
			}
			return go;
		}

		private static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static GameObject Body(string name, float health, float armor, float damage)
		{
			var go = Engine.NewAsset(name);
			var body = go.AddComponent<CharacterBody>();
			body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
			body.baseMaxHealth = health;
			body.baseArmor = armor;
			body.baseDamage = damage;
			body.aimOriginTransform = Child(go, "AimOrigin").transform;
			body.aimOriginTransform.localPosition = new Vector3(0f, 1.4f, 0f);
			go.AddComponent<InputBankTest>();
			go.AddComponent<TeamComponent>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<CharacterMotor>();
			go.AddComponent<CharacterDirection>();
			var ctp = go.AddComponent<CameraTargetParams>();
			ctp.cameraPivotTransform = Child(go, "CameraPivot").transform;
			ctp.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
			ctp.cameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, -10f);
			var model = Child(Child(go, "ModelBase"), "mdl" + name.Replace("Body", ""));
			go.AddComponent<ModelLocator>().modelTransform = model.transform;
			model.AddComponent<CharacterModel>().body = body;
			var hurtBox = Child(model, "MainHurtbox");
			hurtBox.transform.localPosition = Vector3.up;
			var hb = hurtBox.AddComponent<HurtBox>();
			hb.healthComponent = go.GetComponent<HealthComponent>();
			hb.isBullseye = true;
			var skills = go.AddComponent<SkillLocator>();
			var main = go.AddComponent<EntityStateMachine>();
			main.customName = "Body";
			main.initialStateType = main.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
			var weapon = go.AddComponent<EntityStateMachine>();
			weapon.customName = "Weapon";
			weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
			var hurt = go.AddComponent<SetStateOnHurt>();
			hurt.targetStateMachine = main;
			hurt.idleStateMachine = new[] { weapon };
			// Every body here gets the same skill def in all four slots, and it only enters Idle
			// on the Weapon machine; the game's bodies each have their own skills.
			var family = ScriptableObject.CreateInstance<SkillFamily>();
			family.variants = new[] { new SkillFamily.Variant { skillDef = ScriptableObject.CreateInstance<SkillDef>() } };
			family.variants[0].skillDef.activationStateMachineName = "Weapon";
			family.variants[0].skillDef.activationState = new SerializableEntityStateType(typeof(Idle));
			GenericSkill Skill() { var s = go.AddComponent<GenericSkill>(); s._skillFamily = family; return s; }
			skills.primary = Skill();
			skills.secondary = Skill();
			skills.utility = Skill();
			skills.special = Skill();
			return go;
		}
	}
}
