using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.SkillStates
{
	public partial class OnceAgainAsking
	{
		/// <summary>Enemies and allies within this many units of Bernie are asked.</summary>
		private const float range = 16f;

		/// <summary>
		/// The ask itself, once. Effects, sound and shake run on every instance; the stun, the 4×
		/// damage, the donations and Solidarity on the server, where TakeDamage and GiveMoney act.
		/// </summary>
		private void Fire()
		{
			fired = true;
			Vector3 origin = characterBody.corePosition;
			BernieAssets.Fx(BernieAssets.askBlastEffect, origin, range, true);
			BernieSound.Play("sfx_ask", gameObject, false, 1f, false);
			BernieAssets.Shake(origin, 1.5f, 0.4f, 40f);

			if (UnityEngine.Networking.NetworkServer.active)
			{
				SphereSearch search = new SphereSearch();
				search.origin = origin;
				search.radius = range;
				search.mask = LayerIndex.entityPrecise.mask;
				search.queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
				List<HurtBox> hits = new List<HurtBox>();
				search.RefreshCandidates()
					.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(GetTeam()))
					.FilterCandidatesByDistinctHurtBoxEntities()
					.GetHurtBoxes(hits);
				foreach (HurtBox hit in hits)
				{
					HealthComponent hc = hit ? hit.healthComponent : null;
					if (!hc || !hc.alive)
					{
						continue;
					}
					// The donation is read before the hit: the further a target's death is
					// earned, the more it is worth, so each gives `goldPerHealth` gold per point
					// of its full health.
					uint gold = (uint)Mathf.Max(1f, hc.fullCombinedHealth * goldPerHealth);
					hc.TakeDamage(new DamageInfo
					{
						attacker = gameObject,
						inflictor = gameObject,
						damage = damageStat * 4f,
						crit = RollCrit(),
						position = hit.transform.position,
						procCoefficient = 1f,
						damageType = DamageTypeCombo.GenericSpecial | DamageType.Stun1s
					});
					if (characterBody.master)
					{
						characterBody.master.GiveMoney(gold);
					}
					BernieAssets.Fx(BernieAssets.coinEffect, hit.transform.position, 1f, true);
				}

				// Bernie is on his own team, so he gets Solidarity too.
				foreach (TeamComponent member in TeamComponent.GetTeamMembers(GetTeam()))
				{
					CharacterBody ally = member ? member.body : null;
					if (ally && (ally.corePosition - origin).sqrMagnitude <= range * range)
					{
						ally.AddTimedBuff(BernieBuffs.solidarityBuff, 8f);
					}
				}
			}
			if (BernieDevTools.enabledDev)
			{
				Log.Info($"[skill] OnceAgainAsking fired age={fixedAge:F2}");
			}
		}
	}
}
