/*
 * Measures each skill's numbers on a fresh Bernie: enemies and allies are placed at two
 * coordinates, Bernie aims, a button is tapped or held and time runs, then health lost, states,
 * buffs, money and motor values are read. Host.Until is used to read how long a machine stays in a
 * state.
 */
using System.Linq;
using BernieMod.Survivors.Bernie;
using BernieMod.Survivors.Bernie.SkillStates;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

namespace BernieMod.Tests
{
	public class SkillTests
	{
		[Fact]
		public void MittenVolleyBurstsFor240PercentWithin4Point5()
		{
			var bernie = Host.Start();
			var target = Host.Enemy(0f, 15f);
			var near = Host.Enemy(3f, 17f);
			// near stands sqrt(3² + 2²) ≈ 3.6 from the target, inside the 4.5 burst; far stands 6
			// away and must be untouched; each hit one loses 12 × 2.4 = 28.8.
			var far = Host.Enemy(-6f, 15f);
			Host.Aim(bernie, target.corePosition);
			Game.Tap(bernie, "primary");
			Engine.Run(1f);
			Assert.Equal(12f * 2.4f, Host.Lost(target), 2);
			Assert.Equal(12f * 2.4f, Host.Lost(near), 2);
			Assert.Equal(0f, Host.Lost(far));
		}

		[Fact]
		public void TaxTheRichDrainsTheRichestInTheConeFiveTimesASecond()
		{
			var bernie = Host.Start();
			var lemurian = Host.Enemy(-2f, 10f);
			var golem = Host.Enemy(2f, 15f, master: "GolemMaster");
			var beside = Host.Enemy(6f, 0f);
			Host.Aim(bernie, new Vector3(0f, 1f, 12f));
			Game.Hold(bernie, "secondary", true);
			Engine.Run(0.99f);
			Assert.Equal(5 * 12f * 0.6f, Host.Lost(golem), 2);
			// Both the lemurian and the golem lie ahead, but only the golem is drained; holding
			// 0.99 s gives five ticks of 12 × 0.6 = 7.2, 36 in all.
			Assert.Equal(0f, Host.Lost(lemurian) + Host.Lost(beside));
		}

		[Fact]
		public void TaxTheRichFallsBackToTheNearestWithin8()
		{
			var bernie = Host.Start();
			var near = Host.Enemy(0f, -5f);
			var farther = Host.Enemy(0f, -7f);
			var outside = Host.Enemy(9f, 0f);
			Host.Aim(bernie, new Vector3(0f, 1f, 20f));
			Game.Tap(bernie, "secondary");
			Engine.Run(0.1f);
			Assert.Equal(12f * 0.6f, Host.Lost(near), 2);
			// Aim points away from all three, so the fallback picks near at 5 over farther at 7;
			// outside at 9 is beyond the 8 limit.
			Assert.Equal(0f, Host.Lost(farther) + Host.Lost(outside));
		}

		/// <summary>
		/// Elite alone multiplies by 1.6, boss by 1.3, and both together still by 1.3, so the boss
		/// factor replaces the elite one rather than stacking to 2.08.
		/// </summary>
		[Theory]
		[InlineData(false, false, 1f)]
		[InlineData(true, false, 1.6f)]
		[InlineData(false, true, 1.3f)]
		[InlineData(true, true, 1.3f)]
		public void TaxTheRichHitsElitesAndBossesHarder(bool elite, bool boss, float factor)
		{
			var bernie = Host.Start();
			var target = Host.Enemy(0f, 10f, elite, boss, "GolemMaster");
			Host.Aim(bernie, target.corePosition);
			Game.Tap(bernie, "secondary");
			Engine.Run(0.1f);
			Assert.Equal(12f * 0.6f * factor, Host.Lost(target), 2);
		}

		[Fact]
		public void TaxTheRichHealsBernieAloneOrSharesHalfWithAlliesWithin40()
		{
			var bernie = Host.Start();
			var target = Host.Enemy(0f, 10f, master: "GolemMaster");
			Host.Aim(bernie, target.corePosition);
			bernie.healthComponent.health = 100f;
			Game.Tap(bernie, "secondary");
			Engine.Run(0.1f);
			Assert.Equal(100f + 7.2f * 0.3f, bernie.healthComponent.health, 2);

			var ally = Host.Ally(10f, 0f);
			var other = Host.Ally(-10f, 0f);
			var away = Host.Ally(0f, -45f);
			foreach (var b in new[] { bernie, ally, other, away }) b.healthComponent.health = 50f;
			Engine.Run(0.2f);
			Assert.Equal(50f + 7.2f * 0.3f / 2f, bernie.healthComponent.health, 2);
			Assert.Equal(50f + 7.2f * 0.3f / 4f, ally.healthComponent.health, 2);
			Assert.Equal(50f + 7.2f * 0.3f / 4f, other.healthComponent.health, 2);
			// Alone, Bernie gets 30% of the 7.2 hit, 2.16; with allies within 40, one tick's 2.16
			// is split, half to Bernie (1.08) and the rest shared by the two in range (0.54 each),
			// while the ally 45 away gets none.
			Assert.Equal(50f, away.healthComponent.health);
		}

		[Fact]
		public void TaxTheRichEndsOnReleaseAfter0Point3OrAt3Seconds()
		{
			var bernie = Host.Start();
			Game.Tap(bernie, "secondary");
			Engine.Frame();
			Engine.Frame();
			Assert.InRange(Host.Until(bernie, "Weapon2", nameof(TaxTheRich)), 0.25f, 0.4f);
			Engine.Run(6f);
			Game.Hold(bernie, "secondary", true);
			Engine.Frame();
			Engine.Frame();
			// A tap ends at the 0.3 s minimum; after 6 s have passed, holding keeps it up to the 3
			// s limit.
			Assert.InRange(Host.Until(bernie, "Weapon2", nameof(TaxTheRich)), 2.95f, 3.1f);
		}

		[Fact]
		public void FeelTheBernRamsEachEnemyOnceAndStopsWithABlast()
		{
			var bernie = Host.Start();
			var first = Host.Enemy(0f, 6f, master: "GolemMaster");
			var second = Host.Enemy(0.5f, 12f, master: "BeetleMaster");
			bernie.inputBank.moveVector = Vector3.forward;
			Game.Tap(bernie, "utility");
			Engine.Frame();
			Engine.Frame();
			// Two enemies rammed give an expected length of 0.6 + 2 × 0.07 = 0.74 s, within 0.03.
			Assert.InRange(Host.Until(bernie, "Body", nameof(FeelTheBern)), 0.6f + 2 * 0.07f - 0.03f, 0.6f + 2 * 0.07f + 0.03f);
			foreach (var rammed in new[] { first, second })
			{
				Assert.Single(Game.log, l => l.StartsWith(rammed.name + " takes 60 damage"));
				Assert.Equal("StunState", Host.StateOn(rammed, "Body"));
				Assert.True(rammed.HasBuff(RoR2Content.Buffs.OnFire));
			}

			bernie = Host.Start();
			var stopped = Host.Enemy(5f, 24.6f, master: "GolemMaster");
			bernie.inputBank.moveVector = Vector3.forward;
			Game.Tap(bernie, "utility");
			Engine.Run(0.7f);
			// This golem is expected to lose 12 × 3 = 36, from the blast that ends the dash.
			Assert.Equal(12f * 3f, Host.Lost(stopped), 2);
		}

		[Fact]
		public void OnceAgainAskingStunsDamagesCollectsAndGivesSolidarity()
		{
			var bernie = Host.Start();
			var enemies = new[] { Host.Enemy(5f, 0f), Host.Enemy(0f, 8f, master: "GolemMaster") };
			var far = Host.Enemy(0f, 30f);
			var ally = Host.Ally(3f, 3f);
			var away = Host.Ally(0f, -30f);
			Game.Tap(bernie, "special");
			Engine.Run(0.8f);
			foreach (var e in enemies)
			{
				Assert.Equal(12f * 4f, Host.Lost(e), 2);
				Assert.Equal("StunState", Host.StateOn(e, "Body"));
			}
			Assert.Equal(0f, Host.Lost(far));
			// 80/2 + 480/2 = 40 + 240 = 280, and the same 280 a second later shows it is paid
			// once.
			Assert.Equal((uint)(80 / 2 + 480 / 2), bernie.master.money);
			foreach (var b in new[] { bernie, ally })
				Assert.Equal((1.3f, b.baseArmor + 30f), (b.attackSpeed, b.armor));
			Assert.False(away.HasBuff(BernieBuffs.solidarityBuff));
			Engine.Run(1f);
			Assert.Equal((uint)280, bernie.master.money);
			Engine.Run(7.2f);
			// Solidarity gives 1.3 attack speed and +30 armor; 9 s after the special Bernie is
			// back to 1 and 20.
			Assert.Equal((1f, 20f), (bernie.attackSpeed, bernie.armor));
		}

		[Fact]
		public void ThrustersBoostTheFirstMidAirJumpThenCoolDown3Seconds()
		{
			var bernie = Host.Start();
			var motor = bernie.characterMotor;
			void Jump()
			{
				int before = motor.jumpCount;
				Game.Tap(bernie, "jump");
				for (int i = 0; i < 3 && motor.jumpCount == before; i++) Engine.Frame();
			}
			Jump();
			Assert.Equal((1, 15f), (motor.jumpCount, motor.velocity.y));
			Engine.Run(0.2f);
			Jump();
			// The first mid-air jump is boosted to 15 × 1.35 = 20.25.
			Assert.Equal((2, 20.25f), (motor.jumpCount, (float)System.Math.Round(motor.velocity.y, 2)));
			Assert.Contains(Game.log, l => l.Contains("BoostJumpEffect"));
			Engine.Run(1.5f);
			Assert.True(motor.isGrounded);
			Assert.Contains(Game.log, l => l.Contains("CharacterLandImpact"));
			Jump();
			Engine.Run(0.2f);
			Jump();
			// During the 3 s cooldown, with two jumps, the mid-air jump is expected to be refused:
			// the count stays at 1.
			Assert.Equal(1, motor.jumpCount);

			bernie.baseJumpCount = 3;
			bernie.RecalculateStats();
			Jump();
			// With three jumps a mid-air jump goes through during the cooldown, but unboosted at
			// 15.
			Assert.Equal((3, 15f), (motor.jumpCount, motor.velocity.y));
			Engine.Run(3f);
			Jump();
			Engine.Run(0.2f);
			Jump();
			Assert.Equal((2, 20.25f), (motor.jumpCount, (float)System.Math.Round(motor.velocity.y, 2)));
		}

		[Fact]
		public void BundledUpCannotBeSlowedOrFrozen()
		{
			var bernie = Host.Start();
			Assert.Equal((160f, 2f, 20f, 2, 7f, 15f), (bernie.maxHealth, Host.Survivor.bodyPrefab.GetComponent<CharacterBody>().baseRegen, bernie.armor, bernie.maxJumpCount, bernie.moveSpeed, bernie.jumpPower));
			Assert.False(bernie.GetComponent<SetStateOnHurt>().canBeFrozen);
			bernie.AddTimedBuff(RoR2Content.Buffs.Slow50, 5f);
			Engine.Frame();
			Engine.Frame();
			Assert.False(bernie.HasBuff(RoR2Content.Buffs.Slow50));
			Assert.Equal(7f, bernie.moveSpeed);
		}
	}
}
