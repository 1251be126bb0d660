// Stand-in for Risk of Rain 2's characters: bodies with stats and timed buffs, health and the damage
// path, a character motor on a flat ground at y = 0 with gravity, input, teams, models and hurt
// boxes, masters with money, skills and entity state machines.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
	public enum TeamIndex { None = -1, Neutral, Player, Monster }

	public struct TeamMask
	{
		private int bits;
		public static TeamMask GetEnemyTeams(TeamIndex team) => new TeamMask { bits = ~(1 << (int)team) };
		public bool HasTeam(TeamIndex team) => team >= 0 && (bits & (1 << (int)team)) != 0;
	}

	public struct ProcChainMask { }

	public class TeamComponent : MonoBehaviour
	{
		private static readonly List<TeamComponent> all = new List<TeamComponent>();
		public TeamIndex teamIndex { get; set; } = TeamIndex.Neutral;
		public CharacterBody body => GetComponent<CharacterBody>();
		private void Awake() => all.Add(this);
		private void OnDestroy() => all.Remove(this);
		public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) =>
			all.Where(t => t && t.teamIndex == teamIndex).ToList().AsReadOnly();
	}

	public class CharacterBody : MonoBehaviour
	{
		public string baseNameToken;
		public string subtitleNameToken;
		public Texture portraitIcon;
		public Color bodyColor;
		public GameObject _defaultCrosshairPrefab;
		public GameObject preferredPodPrefab;
		public Transform aimOriginTransform;
		public float baseMaxHealth = 100f, baseRegen = 1f, baseArmor, baseMoveSpeed = 7f, baseJumpPower = 15f;
		public float baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f;
		public int baseJumpCount = 1;
		public bool isChampion;
		public bool isSprinting;

		public float maxHealth { get; private set; }
		public float regen { get; private set; }
		public float armor { get; private set; }
		public float moveSpeed { get; private set; }
		public float jumpPower { get; private set; }
		public float damage { get; private set; }
		public float attackSpeed { get; private set; }
		public float crit { get; private set; }
		public int maxJumpCount { get; private set; }
		public bool isElite { get; internal set; }
		public bool isBoss => master && master.isBoss;
		public CharacterMaster master { get; internal set; }

		public HealthComponent healthComponent => GetComponent<HealthComponent>();
		public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
		public InputBankTest inputBank => GetComponent<InputBankTest>();
		public TeamComponent teamComponent => GetComponent<TeamComponent>();
		public SkillLocator skillLocator => GetComponent<SkillLocator>();
		public ModelLocator modelLocator => GetComponent<ModelLocator>();
		public Vector3 footPosition => transform.position;
		public Vector3 corePosition => transform.position + Vector3.up;
		public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

		private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
		public readonly List<(BuffDef buff, float timer)> timedBuffs = new List<(BuffDef, float)>();

		public bool HasBuff(BuffDef buffDef) => buffDef && GetBuffCount(buffDef) > 0;
		public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out var n) ? n : 0;

		public void AddTimedBuff(BuffDef buffDef, float duration)
		{
			int i = timedBuffs.FindIndex(t => t.buff == buffDef);
			if (i >= 0 && !buffDef.canStack) timedBuffs[i] = (buffDef, Math.Max(duration, timedBuffs[i].timer));
			else { timedBuffs.Add((buffDef, duration)); buffs[buffDef] = GetBuffCount(buffDef) + 1; }
			Stubs.Game.Print($"{name} gains {buffDef.name} for {duration:0.##}s");
			RecalculateStats();
		}

		public void ClearTimedBuffs(BuffDef buffDef)
		{
			if (timedBuffs.RemoveAll(t => t.buff == buffDef) == 0) return;
			buffs.Remove(buffDef);
			Stubs.Game.Print($"{name} loses {buffDef.name}");
			RecalculateStats();
		}

		/// <summary>
		/// The body is empty in this stub, so the call changes nothing; in the game it adds to the
		/// body's crosshair spread bloom.
		/// </summary>
		public void AddSpreadBloom(float value) { }

		private void Awake() => RecalculateStats();

		private void FixedUpdate()
		{
			for (int i = timedBuffs.Count - 1; i >= 0; i--)
			{
				var (buff, timer) = timedBuffs[i];
				timer -= Time.fixedDeltaTime;
				if (timer > 0f) { timedBuffs[i] = (buff, timer); continue; }
				timedBuffs.RemoveAt(i);
				if ((buffs[buff] -= 1) == 0) buffs.Remove(buff);
				Stubs.Game.Print($"{name} loses {buff.name}");
				RecalculateStats();
			}
			var hc = healthComponent;
			if (hc && hc.alive) hc.health = Math.Min(hc.fullHealth, hc.health + regen * Time.fixedDeltaTime);
		}

		/// <summary>Stats from the base values, the game's buffs and RecalculateStatsAPI's handlers.</summary>
		public void RecalculateStats()
		{
			// Only base values, ArmorBoost, the slow buffs and the RecalculateStatsAPI armor and
			// attack speed terms count here; the game also scales base stats by level and applies
			// items, which this stub never does.
			var args = RecalculateStatsAPI.Raise(this);
			maxHealth = baseMaxHealth;
			regen = baseRegen;
			armor = baseArmor + args.armorAdd + (HasBuff(RoR2Content.Buffs.ArmorBoost) ? 200f : 0f);
			float slow = (HasBuff(RoR2Content.Buffs.Slow50) ? 0.5f : 0f) + (HasBuff(RoR2Content.Buffs.Slow60) ? 0.6f : 0f)
				+ (HasBuff(RoR2Content.Buffs.Slow80) ? 0.8f : 0f) + (HasBuff(RoR2Content.Buffs.ClayGoo) ? 0.5f : 0f);
			moveSpeed = baseMoveSpeed / (1f + slow);
			jumpPower = baseJumpPower;
			damage = baseDamage;
			attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
			crit = baseCrit;
			maxJumpCount = baseJumpCount;
		}
	}

	public class HealthComponent : MonoBehaviour
	{
		public float health;
		public CharacterBody body;
		public bool alive => health > 0f;
		public float fullHealth => body ? body.maxHealth : 100f;
		/// <summary>
		/// Always equal to fullHealth in this stub, since it has no shield; in the game the
		/// combined value also adds the shield.
		/// </summary>
		public float fullCombinedHealth => fullHealth;

		private void Awake() => body = GetComponent<CharacterBody>();

		public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
		{
			if (!alive || amount <= 0f) return 0f;
			float before = health;
			health = Math.Min(fullHealth, health + amount);
			Stubs.Game.Print($"{name} heals {health - before:0.##} (of {amount:0.##}) -> {health:0.#}/{fullHealth:0.#}");
			return health - before;
		}

		/// <summary>Runs through the On.RoR2.HealthComponent.TakeDamage hooks, then deals the damage.</summary>
		public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Invoke(this, damageInfo);

		internal void TakeDamageProcess(DamageInfo damageInfo)
		{
			if (!alive || damageInfo.rejected) return;
			float damage = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
			float armor = body ? body.armor : 0f;
			damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
			health -= damage;
			var attacker = damageInfo.attacker ? damageInfo.attacker.name : "world";
			Stubs.Game.Print($"{name} takes {damage:0.##} damage from {attacker}{(damageInfo.crit ? " (crit)" : "")} -> {Math.Max(health, 0f):0.#}/{fullHealth:0.#}");
			var type = damageInfo.damageType.damageType;
			if ((type & DamageType.Stun1s) != 0) GetComponent<SetStateOnHurt>()?.SetStun(1f);
			if ((type & DamageType.IgniteOnHit) != 0 && body) body.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f);
			GlobalEventManager.ServerDamageDealt(new DamageReport(damageInfo, this, damage));
			if (alive) return;
			Stubs.Game.Print($"{name} dies");
			// In this stub the object is destroyed at once; in the game a dying body goes through
			// its death handling before it is removed.
			Destroy(gameObject);
		}
	}

	public class SetStateOnHurt : MonoBehaviour
	{
		public EntityStateMachine targetStateMachine;
		public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
		public bool canBeStunned = true;
		public bool canBeFrozen = true;

		public void SetStun(float duration)
		{
			if (!canBeStunned || !targetStateMachine) return;
			Stubs.Game.Print($"{name} is stunned for {duration}s");
			targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun);
			foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
		}
	}

	public class CharacterMotor : MonoBehaviour
	{
		public Vector3 velocity;
		public Vector3 rootMotion;
		public Vector3 moveDirection;
		public int jumpCount;
		private KinematicCharacterMotor motor;
		public KinematicCharacterMotor Motor => motor ?? (motor = new KinematicCharacterMotor());
		public bool isGrounded => Motor.grounded;

		private void FixedUpdate()
		{
			float dt = Time.fixedDeltaTime;
			var body = GetComponent<CharacterBody>();
			var walk = moveDirection * (body ? body.moveSpeed : 7f);
			velocity.x = walk.x;
			velocity.z = walk.z;
			Motor.ungroundTimer -= dt;
			if (!isGrounded) velocity += Physics.gravity * dt;
			var pos = transform.position + velocity * dt + rootMotion;
			rootMotion = Vector3.zero;
			if (pos.y <= 0f && velocity.y <= 0f && Motor.ungroundTimer <= 0f)
			{
				pos.y = 0f;
				velocity.y = 0f;
				if (!Motor.grounded) jumpCount = 0;
				Motor.grounded = true;
			}
			else Motor.grounded = false;
			transform.position = pos;
		}
	}

	public class CharacterDirection : MonoBehaviour
	{
		public Vector3 forward
		{
			get => transform.forward;
			set { value.y = 0f; if (value.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(value); }
		}
	}

	public struct ButtonState
	{
		public bool down, wasDown;
		public bool justPressed => down && !wasDown;
		public void PushState(bool newState) { wasDown = down; down = newState; }
	}

	public class InputBankTest : MonoBehaviour
	{
		public Vector3 moveVector;
		public ButtonState skill1, skill2, skill3, skill4, jump;
		private Vector3 aim = Vector3.forward;
		public Vector3 aimDirection { get => aim; set => aim = value.normalized; }
		public Vector3 aimOrigin => GetComponent<CharacterBody>().aimOrigin;
		public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

		/// <summary>Host side: the buttons held, pushed into the button states each fixed step.</summary>
		internal readonly bool[] held = new bool[5];
		internal readonly bool[] tapped = new bool[5];

		private void FixedUpdate()
		{
			skill1.PushState(held[0] || tapped[0]);
			skill2.PushState(held[1] || tapped[1]);
			skill3.PushState(held[2] || tapped[2]);
			skill4.PushState(held[3] || tapped[3]);
			jump.PushState(held[4] || tapped[4]);
			Array.Clear(tapped, 0, tapped.Length);
		}
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class CharacterModel : MonoBehaviour
	{
		[Serializable]
		public struct RendererInfo
		{
			public Renderer renderer;
			public Material defaultMaterial;
			public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
		}

		public CharacterBody body;
		public RendererInfo[] baseRendererInfos = new RendererInfo[0];
	}

	public class HurtBox : MonoBehaviour
	{
		internal static readonly List<HurtBox> live = new List<HurtBox>();
		public HealthComponent healthComponent;
		public bool isBullseye;
		public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent
			? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
		private void Awake() => live.Add(this);
		private void OnDestroy() => live.Remove(this);
		internal static IEnumerable<HurtBox> Alive => live.Where(h => h && h.gameObject.activeInHierarchy && h.healthComponent && h.healthComponent.alive);
	}

	public class CharacterMaster : MonoBehaviour
	{
		public GameObject bodyPrefab;
		public bool isBoss;
		public TeamIndex teamIndex = TeamIndex.Monster;
		public uint money;

		public void GiveMoney(uint amount)
		{
			money += amount;
			Stubs.Game.Print($"{name} money +{amount} -> {money}");
		}

		public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
		{
			var body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
			body.name = bodyPrefab.name;
			body.master = this;
			body.teamComponent.teamIndex = teamIndex;
			body.RecalculateStats();
			body.healthComponent.health = body.maxHealth;
			return body;
		}
	}

	public class SkillLocator : MonoBehaviour
	{
		[Serializable]
		public struct PassiveSkill
		{
			public bool enabled;
			public string skillNameToken;
			public string skillDescriptionToken;
			public Sprite icon;
		}

		public GenericSkill primary, secondary, utility, special;
		public PassiveSkill passiveSkill;
	}

	public class GenericSkill : MonoBehaviour
	{
		public string skillName;
		public SkillFamily _skillFamily;
		public SkillFamily skillFamily => _skillFamily;
		/// <summary>
		/// This stub always takes the family's default variant, while the game uses the variant
		/// chosen in the loadout or set by an override.
		/// </summary>
		public SkillDef skillDef => _skillFamily && _skillFamily.variants.Length > 0 ? _skillFamily.defaultSkillDef : null;
		public int stock;
		public float rechargeStopwatch;
		public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
		public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

		private void Start() => stock = maxStock;

		private void FixedUpdate()
		{
			if (!skillDef || stock >= maxStock) return;
			rechargeStopwatch += Time.fixedDeltaTime;
			if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
			rechargeStopwatch = 0f;
			stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
		}

		public bool ExecuteIfReady()
		{
			var def = skillDef;
			var machine = stateMachine;
			if (!def || stock < def.requiredStock || !machine || !machine.CanInterruptState(def.interruptPriority)) return false;
			var state = (EntityState)Activator.CreateInstance(def.activationState.stateType);
			if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
			machine.SetInterruptState(state, def.interruptPriority);
			stock -= def.stockToConsume;
			if (def.cancelSprintingOnActivation) GetComponent<CharacterBody>().isSprinting = false;
			Stubs.Game.Print($"{name} uses {def.skillName}");
			return true;
		}
	}

	public class EntityStateMachine : MonoBehaviour
	{
		public string customName;
		public SerializableEntityStateType initialStateType;
		public SerializableEntityStateType mainStateType;
		public EntityState state { get; private set; }
		private EntityState nextState;

		public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
			gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

		public void SetNextState(EntityState newNextState) => nextState = newNextState;
		public void SetNextStateToMain() => nextState = (EntityState)Activator.CreateInstance(mainStateType.stateType);
		public bool CanInterruptState(InterruptPriority priority) =>
			(nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= priority;

		public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
		{
			if (!CanInterruptState(priority)) return false;
			SetNextState(newNextState);
			return true;
		}

		private void SetState(EntityState newState)
		{
			nextState = null;
			state?.OnExit();
			state = newState;
			state.outer = this;
			state.OnEnter();
		}

		private void Start()
		{
			if (state == null && nextState == null) SetState((EntityState)Activator.CreateInstance(initialStateType.stateType));
		}

		private void FixedUpdate()
		{
			if (nextState != null) SetState(nextState);
			state?.FixedUpdate();
		}

		private void Update()
		{
			if (nextState != null) SetState(nextState);
			state?.Update();
		}

		private void OnDestroy() => state?.OnExit();
	}
}

namespace RoR2.Skills
{
	public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

	public class SkillDef : ScriptableObject
	{
		public string skillName;
		public string skillNameToken;
		public string skillDescriptionToken;
		public string[] keywordTokens = new string[0];
		public Sprite icon;
		public string activationStateMachineName;
		public SerializableEntityStateType activationState;
		public InterruptPriority interruptPriority;
		public float baseRechargeInterval;
		public int baseMaxStock = 1;
		public int rechargeStock = 1;
		public int requiredStock = 1;
		public int stockToConsume = 1;
		public bool beginSkillCooldownOnSkillEnd;
		public bool isCombatSkill;
		public bool mustKeyPress;
		public bool cancelSprintingOnActivation;
		public bool forceSprintDuringState;
	}

	public class SkillFamily : ScriptableObject
	{
		[Serializable]
		public struct Variant { public SkillDef skillDef; }
		public Variant[] variants = new Variant[0];
		public uint defaultVariantIndex;
		public SkillDef defaultSkillDef => variants[defaultVariantIndex].skillDef;
	}
}

namespace KinematicCharacterController
{
	public class KinematicCharacterMotor
	{
		internal bool grounded;
		internal float ungroundTimer;

		public void ForceUnground(float time = 0.1f)
		{
			grounded = false;
			ungroundTimer = time;
		}
	}
}
