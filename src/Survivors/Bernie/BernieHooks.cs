/*
 * Applies the tax damage type and the solidarity buff. A TakeDamage hook raises tax damage against
 * elites and bosses. A server damage event turns 30% of tax damage dealt into healing shared
 * across living teammates within 40 units. A stat hook grants the buff's bonuses.
 */
using RoR2;
using R2API;
using System.Collections.Generic;

namespace BernieMod.Survivors.Bernie
{
    public static class BernieHooks
    {
        public static void Init()
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;
        }

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (damageInfo != null && self && self.body && DamageAPI.HasModdedDamageType(damageInfo, BernieAssets.taxDamageType))
            {
                if (self.body.isElite || self.body.isBoss || self.body.isChampion)
                {
                    // Bosses and champions take ×1.3 even when they are also elite, while plain
                    // elites take ×1.6. For example, 100 damage becomes 160 on an elite and 130 on
                    // an elite boss. The change is made before orig so the game applies the raised
                    // value.
                    damageInfo.damage *= (self.body.isBoss || self.body.isChampion) ? 1.3f : 1.6f;
                }
            }
            orig(self, damageInfo);
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (report?.damageInfo == null || !report.attackerBody || !DamageAPI.HasModdedDamageType(report.damageInfo, BernieAssets.taxDamageType))
            {
                return;
            }
            // damageDealt already reflects the multiplier above, so 160 damage dealt yields 48
            // healing.
            float heal = report.damageDealt * 0.3f;
            if (heal <= 0f)
            {
                return;
            }
            var team = TeamComponent.GetTeamMembers(report.attackerBody.teamComponent.teamIndex);
            List<HealthComponent> targets = new List<HealthComponent>();
            // Distance is compared squared, against 1600, which avoids a square root. The attacker
            // is counted like any other living team member.
            const float radius = 40f;
            foreach (TeamComponent member in team)
            {
                if (!member || !member.body || !member.body.healthComponent || !member.body.healthComponent.alive)
                {
                    continue;
                }
                if ((member.body.corePosition - report.attackerBody.corePosition).sqrMagnitude > radius * radius)
                {
                    continue;
                }
                targets.Add(member.body.healthComponent);
            }
            if (targets.Count == 0)
            {
                return;
            }
            // Half the healing goes to the attacker and the other half is shared evenly by the
            // rest. With 30 healing and three targets, the attacker gets 15 and the other two get
            // 7.5 each; alone, the attacker gets all 30.
            float selfHeal = targets.Count == 1 ? heal : heal * 0.5f;
            float each = targets.Count == 1 ? 0f : (heal * 0.5f / (targets.Count - 1));
            foreach (HealthComponent hc in targets)
            {
                hc.Heal(hc == report.attackerBody.healthComponent ? selfHeal : each, default(ProcChainMask), true);
            }
            if (BernieDevTools.enabledDev)
            {
                Log.Info($"[skill] tax hit {report.victimBody?.name} dmg={report.damageDealt:F1} elite={report.victimBody?.isElite} healed={heal:F1} over {targets.Count}");
            }
        }

        /// <summary>
        /// Only the presence of the buff matters, not its stack count. It adds 0.3 to the attack
        /// speed multiplier and 30 armor.
        /// </summary>
        private static void GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(BernieBuffs.solidarityBuff))
            {
                args.attackSpeedMultAdd += 0.3f;
                args.armorAdd += 30f;
            }
        }
    }
}
