// Stand-in for R2API: the language table, prefab cloning, modded damage types carried from a
// BulletAttack into the DamageInfo it deals, the stat hook raised on every stat recalculation,
// and the network compatibility attribute.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace R2API
{
	public static class LanguageAPI
	{
		public static void Add(string key, string value) => Language.strings[key] = value;
	}

	public static class PrefabAPI
	{
		/// <summary>A clone of the prefab under a new name, kept as a prefab (out of the scene).</summary>
		public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
		{
			var clone = Stubs.Engine.Clone(g, null, true);
			clone.name = nameToSet;
			return clone;
		}
	}

	public static class DamageAPI
	{
		public enum ModdedDamageType { }
		private static int reserved;
		private static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> types = new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();

		public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)reserved++;
		public static void AddModdedDamageType(BulletAttack bulletAttack, ModdedDamageType type) => types.GetOrCreateValue(bulletAttack).Add(type);
		public static bool HasModdedDamageType(DamageInfo damageInfo, ModdedDamageType type) =>
			types.TryGetValue(damageInfo, out var set) && set.Contains(type);

		internal static void Carry(object from, object to)
		{
			if (types.TryGetValue(from, out var set)) types.GetOrCreateValue(to).UnionWith(set);
		}
	}

	public static class RecalculateStatsAPI
	{
		public class StatHookEventArgs
		{
			public float armorAdd;
			public float attackSpeedMultAdd;
		}

		public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
		public static event StatHookEventHandler GetStatCoefficients;

		internal static StatHookEventArgs Raise(CharacterBody body)
		{
			var args = new StatHookEventArgs();
			GetStatCoefficients?.Invoke(body, args);
			return args;
		}
	}
}

namespace R2API.Utils
{
	public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
	public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
	public class NetworkCompatibility : Attribute
	{
		public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion) { }
	}
}
