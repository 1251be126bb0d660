/*
 * Collects everything the plugin creates into static lists, which ContentPacks later copies into
 * its content pack. The Add methods only append and never check for duplicates or null, so an
 * object added twice is registered twice. Anything added after the pack is loaded never reaches
 * the game. CreateSurvivor and CreateAndAddBuff build ScriptableObject defs, fill them from their
 * arguments and register them in the same step.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BernieMod.Modules
{
	/// <summary>
	/// Everything the plugin registers. ContentPacks hands these lists to the game.
	/// </summary>
	internal static class Content
	{
		internal static List<GameObject> bodyPrefabs = new List<GameObject>();
		internal static List<GameObject> masterPrefabs = new List<GameObject>();
		internal static List<GameObject> projectilePrefabs = new List<GameObject>();
		internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
		internal static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
		internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
		internal static List<SkillDef> skillDefs = new List<SkillDef>();
		internal static List<Type> entityStates = new List<Type>();
		internal static List<BuffDef> buffDefs = new List<BuffDef>();

		internal static void AddCharacterBodyPrefab(GameObject bodyPrefab) => bodyPrefabs.Add(bodyPrefab);
		internal static void AddMasterPrefab(GameObject masterPrefab) => masterPrefabs.Add(masterPrefab);
		internal static void AddProjectilePrefab(GameObject projectilePrefab) => projectilePrefabs.Add(projectilePrefab);
		internal static void AddSurvivorDef(SurvivorDef survivorDef) => survivorDefs.Add(survivorDef);
		internal static void AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
		internal static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
		internal static void AddEntityState(Type entityState) => entityStates.Add(entityState);
		internal static void AddBuffDef(BuffDef buffDef) => buffDefs.Add(buffDef);

		/// <summary>
		/// The survivor def shown in character select. An unlockable, when given, is registered
		/// with it.
		/// </summary>
		internal static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
		{
			SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
			survivorDef.bodyPrefab = bodyPrefab;
			survivorDef.displayPrefab = displayPrefab;
			survivorDef.primaryColor = charColor;

			// A body prefab named XBody gives the cached name X; Replace removes every "Body" in
			// the name, not just a trailing one.
			survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
			// Each token is the prefix plus a fixed suffix, so the prefix "P_" gives "P_NAME" and
			// "P_DESCRIPTION"; the language entries must use these keys.
			survivorDef.displayNameToken = tokenPrefix + "NAME";
			survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
			survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
			survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";

			survivorDef.desiredSortPosition = sortPosition;
			survivorDef.unlockableDef = unlockableDef;

			// A null unlockable is skipped, and the survivor is left without one.
			if (unlockableDef) unlockableDefs.Add(unlockableDef);
			AddSurvivorDef(survivorDef);
		}

		internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
		{
			BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
			buffDef.name = buffName;
			buffDef.buffColor = buffColor;
			buffDef.canStack = canStack;
			buffDef.isDebuff = isDebuff;
			buffDef.iconSprite = buffIcon;

			AddBuffDef(buffDef);
			return buffDef;
		}
	}
}
