// Stand-in for Risk of Rain 2's attacks: damage info and types, blast and bullet attacks, sphere and
// bullseye searches over live hurt boxes, damage trails, projectiles that fly and explode, the
// server damage event, and the MonoMod hook On.RoR2.HealthComponent.TakeDamage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
	[Flags]
	public enum DamageType : uint
	{
		Generic = 0,
		IgniteOnHit = 1 << 7,
		Stun1s = 1 << 5,
	}

	[Flags]
	public enum DamageSource : byte { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }

	public struct DamageTypeCombo
	{
		public DamageType damageType;
		public DamageSource damageSource;
		public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
		public static DamageTypeCombo GenericUtility => new DamageTypeCombo { damageSource = DamageSource.Utility };
		public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };
		public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
		public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) =>
			new DamageTypeCombo { damageType = a.damageType | b, damageSource = a.damageSource };
	}

	public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

	public class DamageInfo
	{
		public GameObject attacker;
		public GameObject inflictor;
		public float damage;
		public bool crit;
		public Vector3 position;
		public Vector3 force;
		public float procCoefficient = 1f;
		public DamageTypeCombo damageType;
		public bool rejected;
	}

	public class DamageReport
	{
		public DamageInfo damageInfo;
		public HealthComponent victim;
		public CharacterBody victimBody;
		public CharacterBody attackerBody;
		public float damageDealt;

		public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
		{
			this.damageInfo = damageInfo;
			this.victim = victim;
			this.damageDealt = damageDealt;
			victimBody = victim ? victim.body : null;
			attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
		}
	}

	public static class GlobalEventManager
	{
		public static event Action<DamageReport> onServerDamageDealt;
		internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
	}

	public struct LayerIndex
	{
		public LayerMask mask;
		public static LayerIndex entityPrecise => new LayerIndex { mask = 1 << 15 };
		public static class CommonMasks { public static LayerMask bullet => 1 << 15 | 1 << 11 | 1; }
	}

	internal static class Hits
	{
		/// <summary>A hurt box counts as a sphere of this radius around its transform.</summary>
		public const float HurtBoxRadius = 1f;

		public static TeamIndex TeamOf(GameObject go) =>
			go && go.GetComponent<TeamComponent>() ? go.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;

		/// <summary>One hurt box a victim within radius of position, enemies of team only.</summary>
		public static IEnumerable<HurtBox> InSphere(Vector3 position, float radius, TeamIndex team, GameObject self) =>
			HurtBox.Alive.Where(h => h.teamIndex != team && h.healthComponent.gameObject != self
				&& (h.transform.position - position).magnitude <= radius + HurtBoxRadius)
				.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
	}

	public class BlastAttack
	{
		public enum FalloffModel { None, Linear, SweetSpot }
		public GameObject attacker, inflictor;
		public TeamIndex teamIndex;
		public float baseDamage, baseForce, radius, procCoefficient = 1f;
		public Vector3 bonusForce, position;
		public FalloffModel falloffModel;
		public DamageTypeCombo damageType;
		public bool crit;
		public AttackerFiltering attackerFiltering;

		public void Fire()
		{
			var self = attackerFiltering == AttackerFiltering.NeverHitSelf ? attacker : null;
			foreach (var h in Hits.InSphere(position, radius, teamIndex, self))
			{
				float d = (h.transform.position - position).magnitude;
				float falloff = falloffModel == FalloffModel.None ? 1f : Mathf.Clamp(1f - d / radius, 0.25f, 1f);
				h.healthComponent.TakeDamage(new DamageInfo
				{
					attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, position = h.transform.position,
					force = bonusForce, procCoefficient = procCoefficient, damageType = damageType,
				});
			}
		}
	}

	public class BulletAttack
	{
		public enum FalloffModel { None, DefaultBullet, Buckshot }
		public GameObject owner, weapon;
		public Vector3 origin, aimVector;
		public float minSpread, maxSpread, damage, procCoefficient = 1f, force, maxDistance = 200f, radius;
		public uint bulletCount = 1;
		public bool isCrit, smartCollision;
		public FalloffModel falloffModel;
		public LayerMask hitMask, stopperMask;
		public DamageTypeCombo damageType;

		/// <summary>Hits the nearest enemy hurt box along the aim, within radius of the line.</summary>
		public void Fire()
		{
			// This stub ignores spread, hitMask, stopperMask, smartCollision and falloffModel:
			// every bullet goes straight along aimVector at full damage, and there is no world
			// geometry to block it. The game casts physics rays with random spread and applies
			// distance falloff for its falloff models.
			var dir = aimVector.normalized;
			var team = Hits.TeamOf(owner);
			for (uint i = 0; i < bulletCount; i++)
			{
				var hit = HurtBox.Alive.Where(h => h.teamIndex != team && h.healthComponent.gameObject != owner)
					.Select(h => (h, t: Vector3.Dot(h.transform.position - origin, dir)))
					.Where(x => x.t >= 0f && x.t <= maxDistance && (x.h.transform.position - (origin + dir * x.t)).magnitude <= radius + Hits.HurtBoxRadius)
					.OrderBy(x => x.t).Select(x => x.h).FirstOrDefault();
				if (!hit) continue;
				var info = new DamageInfo
				{
					attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = hit.transform.position,
					force = dir * force, procCoefficient = procCoefficient, damageType = damageType,
				};
				R2API.DamageAPI.Carry(this, info);
				hit.healthComponent.TakeDamage(info);
			}
		}
	}

	public class SphereSearch
	{
		public Vector3 origin;
		public float radius;
		public LayerMask mask;
		public QueryTriggerInteraction queryTriggerInteraction;
		private List<HurtBox> candidates = new List<HurtBox>();

		public SphereSearch RefreshCandidates()
		{
			// The mask and queryTriggerInteraction fields are ignored here, so every live hurt box
			// in range is a candidate; the game runs a physics overlap query that uses the layer
			// mask.
			candidates = HurtBox.Alive.Where(h => (h.transform.position - origin).magnitude <= radius + Hits.HurtBoxRadius).ToList();
			return this;
		}

		public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask)
		{
			candidates = candidates.Where(h => mask.HasTeam(h.teamIndex)).ToList();
			return this;
		}

		public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
		{
			candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
			return this;
		}

		public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates);
	}

	public class BullseyeSearch
	{
		public enum SortMode { None, Distance, Angle, DistanceAndAngle }
		public TeamMask teamMaskFilter;
		public bool filterByLoS;
		public Vector3 searchOrigin, searchDirection;
		public SortMode sortMode;
		public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
		private List<HurtBox> candidates = new List<HurtBox>();

		public void RefreshCandidates()
		{
			// Here filterByLoS is ignored and SortMode.DistanceAndAngle leaves the order unsorted.
			// The game drops targets without line of sight when the flag is set.
			var found = HurtBox.Alive.Where(h => h.isBullseye && teamMaskFilter.HasTeam(h.teamIndex))
				.Select(h => (h, d: (h.transform.position - searchOrigin).magnitude, a: Vector3.Angle(h.transform.position - searchOrigin, searchDirection)))
				.Where(x => x.d <= maxDistanceFilter && x.a <= maxAngleFilter);
			if (sortMode == SortMode.Distance) found = found.OrderBy(x => x.d);
			if (sortMode == SortMode.Angle) found = found.OrderBy(x => x.a);
			candidates = found.Select(x => x.h).ToList();
		}

		public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);
		public IEnumerable<HurtBox> GetResults() => candidates;
	}

	/// <summary>Lays a point every 0.2 s while active; each point burns enemies within radius.</summary>
	public class DamageTrail : MonoBehaviour
	{
		public GameObject owner;
		public float radius = 1f, pointLifetime = 1f, damagePerSecond;
		public DamageTypeCombo damageType;
		public bool active = true;
		private readonly List<(Vector3 pos, float age)> points = new List<(Vector3, float)>();
		private float tick;

		private void FixedUpdate()
		{
			for (int i = points.Count - 1; i >= 0; i--)
				if ((points[i] = (points[i].pos, points[i].age + Time.fixedDeltaTime)).age > pointLifetime) points.RemoveAt(i);
			if ((tick -= Time.fixedDeltaTime) > 0f) return;
			tick = 0.2f;
			if (active) points.Add((transform.position, 0f));
			var victims = points.SelectMany(p => Hits.InSphere(p.pos, radius, Hits.TeamOf(owner), owner)).GroupBy(h => h.healthComponent).Select(g => g.First());
			foreach (var h in victims.ToList())
				h.healthComponent.TakeDamage(new DamageInfo { attacker = owner, inflictor = gameObject, damage = damagePerSecond * 0.2f, position = h.transform.position, damageType = damageType });
		}
	}

	public class TeamFilter : MonoBehaviour
	{
		public TeamIndex teamIndex;
	}

	public class AntiGravityForce : MonoBehaviour
	{
		public float antiGravityCoefficient;
		private void FixedUpdate()
		{
			var rb = GetComponent<Rigidbody>();
			if (rb && rb.useGravity) rb.velocity -= Physics.gravity * antiGravityCoefficient * Time.fixedDeltaTime;
		}
	}
}

namespace RoR2.Projectile
{
	public class ProjectileManager : MonoBehaviour
	{
		public static ProjectileManager instance;
		private void Awake() => instance = this;

		public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit)
		{
			var go = Instantiate(prefab, position, rotation);
			go.GetComponent<ProjectileController>().owner = owner;
			var pd = go.GetComponent<ProjectileDamage>();
			pd.damage = damage;
			pd.force = force;
			pd.crit = crit;
			go.GetComponent<TeamFilter>().teamIndex = Hits.TeamOf(owner);
			Stubs.Game.Print($"projectile {prefab.name} fired by {owner.name} for {damage:0.##}");
		}
	}

	public class ProjectileController : MonoBehaviour
	{
		public GameObject ghostPrefab;
		public string startSound;
		public GameObject owner;

		private void Start()
		{
			if (!ghostPrefab) return;
			var ghost = Instantiate(ghostPrefab, transform.position, transform.rotation);
			var controller = ghost.GetComponent<ProjectileGhostController>();
			if (controller) controller.authorityTransform = transform;
		}
	}

	public class ProjectileGhostController : MonoBehaviour
	{
		public Transform authorityTransform;
		private void LateUpdate()
		{
			if (!authorityTransform) { Destroy(gameObject); return; }
			transform.position = authorityTransform.position;
			transform.rotation = authorityTransform.rotation;
		}
	}

	public class ProjectileDamage : MonoBehaviour
	{
		public float damage, force;
		public bool crit;
		public DamageTypeCombo damageType;
	}

	public class ProjectileSimple : MonoBehaviour
	{
		public float desiredForwardSpeed = 40f;
		public float lifetime = 5f;
		private float age;

		private void Start()
		{
			var rb = GetComponent<Rigidbody>();
			if (rb) rb.velocity = transform.forward * desiredForwardSpeed;
		}

		private void FixedUpdate()
		{
			var rb = GetComponent<Rigidbody>();
			if (rb && rb.useGravity) rb.velocity += Physics.gravity * Time.fixedDeltaTime;
			transform.position += (rb ? rb.velocity : transform.forward * desiredForwardSpeed) * Time.fixedDeltaTime;
			if ((age += Time.fixedDeltaTime) > lifetime) Destroy(gameObject);
		}
	}

	/// <summary>Explodes on an enemy within reach, on the ground or at the end of its lifetime.</summary>
	public class ProjectileImpactExplosion : MonoBehaviour
	{
		public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 5f;
		public BlastAttack.FalloffModel falloffModel;
		public bool destroyOnEnemy = true, destroyOnWorld;
		public GameObject impactEffect;
		private float age;
		private bool exploded;

		private void FixedUpdate()
		{
			if (exploded) return;
			var owner = GetComponent<ProjectileController>().owner;
			var team = GetComponent<TeamFilter>().teamIndex;
			bool onEnemy = destroyOnEnemy && Hits.InSphere(transform.position, 0.5f, team, owner).Any();
			bool onWorld = destroyOnWorld && transform.position.y <= 0f;
			if (!onEnemy && !onWorld && (age += Time.fixedDeltaTime) < lifetime) return;
			exploded = true;
			var pd = GetComponent<ProjectileDamage>();
			if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
			new BlastAttack
			{
				attacker = owner, inflictor = gameObject, teamIndex = team, baseDamage = pd.damage * blastDamageCoefficient,
				baseForce = pd.force, position = transform.position, radius = blastRadius, procCoefficient = blastProcCoefficient,
				falloffModel = falloffModel, damageType = pd.damageType, crit = pd.crit, attackerFiltering = AttackerFiltering.NeverHitSelf,
			}.Fire();
			Destroy(gameObject);
		}
	}
}

namespace On.RoR2
{
	/// <summary>Stand-in for the MonoMod hook assembly's On.RoR2.HealthComponent.</summary>
	public static class HealthComponent
	{
		public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
		public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

		private static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
		public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

		/// <summary>The last hook added runs first; the innermost orig is the game's own method.</summary>
		internal static void Invoke(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
		{
			orig_TakeDamage call = (s, d) => s.TakeDamageProcess(d);
			foreach (var hook in hooks)
			{
				var next = call;
				call = (s, d) => hook(next, s, d);
			}
			call(self, damageInfo);
		}
	}
}
