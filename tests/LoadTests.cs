/*
 * Checks that loading fills the content pack with the body, AI master, survivor, display, four
 * skill families and their states, one buff and one projectile, that each skill button puts its
 * state machine into its skill state, and that the AI master spawns a working body.
 */
using System.Linq;
using BernieMod.Survivors.Bernie;
using BernieMod.Survivors.Bernie.Components;
using BernieMod.Survivors.Bernie.SkillStates;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

namespace BernieMod.Tests
{
	public class LoadTests
	{
		[Fact]
		public void TheContentPackHoldsTheSurvivorAndAllItsParts()
		{
			var pack = Host.Pack;
			var body = pack.bodyPrefabs.Single().GetComponent<CharacterBody>();
			Assert.Equal("BernieBody", body.name);
			// Base stats are compared as one tuple: health, regen, armor, jump count, move speed,
			// jump power.
			Assert.Equal((160f, 2f, 20f, 2, 7f, 15f), (body.baseMaxHealth, body.baseRegen, body.baseArmor, body.baseJumpCount, body.baseMoveSpeed, body.baseJumpPower));
			Assert.Equal("BernieMonsterMaster", pack.masterPrefabs.Single().name);
			Assert.Same(body.gameObject, pack.masterPrefabs.Single().GetComponent<CharacterMaster>().bodyPrefab);
			var survivor = pack.survivorDefs.Single();
			Assert.Same(body.gameObject, survivor.bodyPrefab);
			Assert.Equal("BernieDisplay", survivor.displayPrefab.name);
			Assert.Equal("SYTEZO_BERNIE_NAME", survivor.displayNameToken);
			Assert.Equal("SYTEZO_BERNIE_OUTRO_FAILURE", survivor.mainEndingEscapeFailureFlavorToken);
			Assert.Equal(4, pack.skillFamilies.Length);
			Assert.Equal(new[] { "BernieMittenVolley", "BernieTaxTheRich", "BernieFeelTheBern", "BernieOnceAgainAsking" },
				pack.skillFamilies.Select(f => f.defaultSkillDef.skillName));
			// skillDefs must hold exactly the families' default defs in the same order.
			Assert.Equal(pack.skillFamilies.Select(f => f.defaultSkillDef), pack.skillDefs);
			// BernieMain comes first, then the four skill states in slot order.
			Assert.Equal(new[] { typeof(BernieMain), typeof(MittenVolley), typeof(TaxTheRich), typeof(FeelTheBern), typeof(OnceAgainAsking) }, pack.entityStateTypes);
			Assert.Same(BernieBuffs.solidarityBuff, pack.buffDefs.Single());
			Assert.Same(BernieAssets.mittenProjectilePrefab, pack.projectilePrefabs.Single());
		}

		/// <summary>
		/// Each case names the button, the state machine it drives and the state expected there
		/// after two frames.
		/// </summary>
		[Theory]
		[InlineData("primary", "Weapon", nameof(MittenVolley))]
		[InlineData("secondary", "Weapon2", nameof(TaxTheRich))]
		[InlineData("utility", "Body", nameof(FeelTheBern))]
		[InlineData("special", "Weapon2", nameof(OnceAgainAsking))]
		public void EachSkillSlotActivatesItsState(string button, string machine, string state)
		{
			var bernie = Host.Start();
			Game.Tap(bernie, button);
			Engine.Frame();
			Engine.Frame();
			Assert.Equal(state, Host.StateOn(bernie, machine));
		}

		[Fact]
		public void TheAiMasterSpawnsABernieBody()
		{
			Host.Start();
			var body = Game.Spawn("BernieMonsterMaster", new Vector3(5f, 0f, 5f));
			Assert.Equal("BernieBody", body.name);
			Assert.True(body.GetComponent<BernieThrusterComponent>());
			Engine.Run(0.6f);
			// After 0.6 s the spawned body's Body machine has settled into BernieMain.
			Assert.Equal(nameof(BernieMain), Host.StateOn(body, "Body"));
		}
	}
}
