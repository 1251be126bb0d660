/*
 * Rebuilds a body prefab's skills. ClearGenericSkills strips the existing GenericSkill components
 * and locator slots. CreateGenericSkillWithSkillFamily then adds one GenericSkill with an empty
 * family per slot, and the Add*Skills methods append skill defs to that slot's family as variants.
 * The calls must come in that order, since the Add methods read the locator slot and fail on an
 * empty one. CreateSkillDef turns a SkillDefInfo into a registered SkillDef, and each family is
 * registered as it is made.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BernieMod.Modules
{
	internal static class Skills
	{
		/// <summary>Removes the body's GenericSkills, as cloned from Commando, and empties the slots.</summary>
		internal static void ClearGenericSkills(GameObject targetPrefab)
		{
			// DestroyImmediate takes the components off at once, so later GetComponent calls in
			// the same setup no longer find them.
			foreach (GenericSkill skill in targetPrefab.GetComponents<GenericSkill>())
			{
				Object.DestroyImmediate(skill);
			}
			SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
			// Clearing the slots keeps the locator from pointing at destroyed skills until new
			// ones are created.
			skillLocator.primary = null;
			skillLocator.secondary = null;
			skillLocator.utility = null;
			skillLocator.special = null;
		}

		/// <summary>A GenericSkill with a new, empty skill family, put in the slot given.</summary>
		internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot)
		{
			SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
			GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
			// Names join the prefab name and the slot: "XBody" with Primary gives "XBodyPrimary"
			// and the family "XBodyPrimaryFamily".
			skill.skillName = targetPrefab.name + skillSlot;

			SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
			family.name = targetPrefab.name + skillSlot + "Family";
			// An empty variant array lets AddSkillsToFamily append from index 0.
			family.variants = new SkillFamily.Variant[0];
			skill._skillFamily = family;
			Content.AddSkillFamily(family);

			// Any other slot value leaves the locator untouched, though the component and family
			// are still added and registered.
			switch (skillSlot)
			{
				case SkillSlot.Primary: skillLocator.primary = skill; break;
				case SkillSlot.Secondary: skillLocator.secondary = skill; break;
				case SkillSlot.Utility: skillLocator.utility = skill; break;
				case SkillSlot.Special: skillLocator.special = skill; break;
			}
			return skill;
		}

		internal static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
			AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);

		internal static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
			AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);

		internal static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
			AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);

		internal static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
			AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

		private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
		{
			// Appends after the existing variants and keeps the defs in order: a family holding
			// one variant, given two defs, is resized to three, and the defs land at indexes 1 and
			// 2.
			int start = skillFamily.variants.Length;
			System.Array.Resize(ref skillFamily.variants, start + skillDefs.Length);
			for (int i = 0; i < skillDefs.Length; i++)
			{
				skillFamily.variants[start + i] = new SkillFamily.Variant { skillDef = skillDefs[i] };
			}
		}

		/// <summary>Makes the skill def from its info and registers it.</summary>
		internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
		{
			SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
			skillDef.name = skillDefInfo.skillName;
			skillDef.skillName = skillDefInfo.skillName;
			skillDef.skillNameToken = skillDefInfo.skillNameToken;
			skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
			skillDef.keywordTokens = skillDefInfo.keywordTokens;
			skillDef.icon = skillDefInfo.skillIcon;

			skillDef.activationState = skillDefInfo.activationState;
			skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
			skillDef.interruptPriority = skillDefInfo.interruptPriority;

			skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
			skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
			skillDef.rechargeStock = skillDefInfo.rechargeStock;
			skillDef.requiredStock = skillDefInfo.requiredStock;
			skillDef.stockToConsume = skillDefInfo.stockToConsume;
			skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;

			skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
			skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
			skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
			skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

			// Every def made here is registered, whether or not it is later added to a family.
			Content.AddSkillDef(skillDef);
			return skillDef;
		}
	}

	/// <summary>
	/// What a skill def is made from. The defaults give a usable skill: one stock, recharging one
	/// at a time, one spent per use.
	/// </summary>
	internal class SkillDefInfo
	{
		public string skillName;
		public string skillNameToken;
		public string skillDescriptionToken;
		/// <summary>
		/// An empty array rather than null, so code that lists keyword tokens can loop over any def
		/// without a check.
		/// </summary>
		public string[] keywordTokens = new string[0];
		public Sprite skillIcon;

		public SerializableEntityStateType activationState;
		public string activationStateMachineName;
		public InterruptPriority interruptPriority = InterruptPriority.Any;

		/// <summary>
		/// Zero unless set, so a skill built from the defaults has no cooldown.
		/// </summary>
		public float baseRechargeInterval;
		public int baseMaxStock = 1;
		public int rechargeStock = 1;
		public int requiredStock = 1;
		public int stockToConsume = 1;
		public bool beginSkillCooldownOnSkillEnd;

		public bool isCombatSkill = true;
		public bool mustKeyPress;
		public bool cancelSprintingOnActivation = true;
		public bool forceSprintDuringState;

		public SkillDefInfo() { }

		/// <summary>
		/// A skill with no cooldown, such as a primary. An agile one can be used while sprinting.
		/// </summary>
		public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
			SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
		{
			this.skillName = skillName;
			this.skillNameToken = skillNameToken;
			this.skillDescriptionToken = skillDescriptionToken;
			this.skillIcon = skillIcon;
			this.activationState = activationState;
			this.activationStateMachineName = activationStateMachineName;
			// Only the agile flag is inverted; every other field keeps its default, so such a
			// skill still has one stock and zero recharge.
			cancelSprintingOnActivation = !agile;
		}
	}
}
