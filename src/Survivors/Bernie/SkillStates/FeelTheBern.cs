/*
 * A dash that shoves the character along a fixed horizontal direction for about 0.6 s. A blast
 * fires at launch, a burning damage trail is left behind, each enemy in front is rammed and
 * knocked aside, and a larger blast fires where the dash ends. Damage, movement and ending the
 * state happen only on the authority, while effects, sound, animator calls and the trail run on
 * every instance. Each ram adds a short slowdown and lengthens the dash, and the rammed set stops
 * the same target from being hit twice.
 */
using BernieMod.Survivors.Bernie.Components;
using EntityStates;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.SkillStates
{
    public class FeelTheBern : BaseSkillState
    {
        private Vector3 dir;
        private DamageTrail trail;
        private float exhaustTimer;
        /// <summary>
        /// HealthComponents already rammed during this dash; HashSet.Add returning false is what
        /// skips repeat hits.
        /// </summary>
        private readonly HashSet<HealthComponent> rammed = new HashSet<HealthComponent>();
        private int ramCount;
        private float hitStop;

        public override void OnEnter()
        {
            base.OnEnter();
            if (BernieDevTools.enabledDev)
            {
                Log.Info($"[skill] FeelTheBern enter auth={isAuthority} server={UnityEngine.Networking.NetworkServer.active}");
            }
            // Uses move input when there is meaningful input (squared length above 0.01),
            // otherwise the current facing. The direction is then flattened and normalised and
            // stays fixed for the whole dash.
            dir = inputBank.moveVector.sqrMagnitude > 0.01f ? inputBank.moveVector : characterDirection.forward;
            dir.y = 0;
            dir.Normalize();
            characterDirection.forward = dir;

            BernieAnimator animator = BernieAnimator.Find(gameObject);
            animator?.SetBern(true);
            animator?.Hop();
            BernieSound.Play("sfx_bern", gameObject, false, 1f, false);
            gameObject.GetComponent<BernieVoiceComponent>()?.Say("vo_bern", true, 0f);

            if (isAuthority)
            {
                if (characterMotor.isGrounded)
                {
                    // Breaking ground contact for 0.1 s lets the upward velocity of at least 6
                    // take effect instead of being snapped back to the floor.
                    characterMotor.Motor.ForceUnground(0.1f);
                    characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, 6f);
                }
                // The launch blast is centred 1.5 units behind the feet, opposite the dash
                // direction.
                Vector3 pos = characterBody.footPosition - dir * 1.5f;
                BernieAssets.Fx(BernieAssets.launchEffect, pos, 3f, true);
                Blast(pos, 6f, 2f, DamageType.IgniteOnHit, 600f);
            }
            BernieAssets.Shake(transform.position, 1.2f, 0.35f, 40f);
            if (BernieAssets.fireTrailPrefab)
            {
                // Parented to the character so it follows the dash; OnExit detaches it.
                trail = Object.Instantiate(BernieAssets.fireTrailPrefab, transform).GetComponent<DamageTrail>();
                trail.transform.position = characterBody.footPosition;
                trail.owner = gameObject;
                trail.radius *= 2.5f;
                trail.pointLifetime = 4f;
                trail.damagePerSecond = damageStat * 1.5f;
                trail.damageType = DamageTypeCombo.GenericUtility | DamageType.IgniteOnHit;
            }
            if (UnityEngine.Networking.NetworkServer.active)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, 0.85f);
            }
        }

        /// <summary>
        /// Flat-damage blast with no falloff and no self-hit. Upward bonus force is 40% of the base
        /// force, and the extra damage type is combined with the utility flag.
        /// </summary>
        private void Blast(Vector3 pos, float radius, float coefficient, DamageType extra, float force)
        {
            new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * coefficient,
                baseForce = force,
                bonusForce = Vector3.up * force * 0.4f,
                position = pos,
                radius = radius,
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericUtility | extra,
                crit = RollCrit(),
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The timer starts at zero, so an exhaust puff spawns on the first step and then every
            // 0.08 s, pointing against the dash.
            exhaustTimer -= Time.fixedDeltaTime;
            if (exhaustTimer <= 0f)
            {
                exhaustTimer = 0.08f;
                Transform exhaust = FindModelChild("Exhaust");
                BernieAssets.Fx(BernieAssets.muzzleEffect, exhaust ? exhaust.position : transform.position, 1.5f, false, -dir);
            }
            if (!isAuthority)
            {
                return;
            }
            hitStop -= Time.fixedDeltaTime;
            // For 0.07 s after a ram, movement drops to 15% to give the hit weight.
            float slow = hitStop > 0f ? 0.15f : 1f;
            // Root motion is added per step: at move speed 7 this is 38.5 units/s, about 23 units
            // over the base 0.6 s.
            characterMotor.rootMotion += dir * moveSpeedStat * 5.5f * slow * Time.fixedDeltaTime;
            characterDirection.forward = dir;
            RamCheck();
            // Each ram lengthens the dash by 0.07 s, so three rams end it at 0.81 s.
            if (fixedAge >= 0.6f + ramCount * 0.07f)
            {
                outer.SetNextStateToMain();
            }
        }

        private void RamCheck()
        {
            SphereSearch search = new SphereSearch();
            // The search sphere sits 1.2 units ahead of the body's core, so it mostly catches
            // enemies in front.
            search.origin = characterBody.corePosition + dir * 1.2f;
            search.radius = 3.2f;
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
                if (!hc || !hc.alive || !rammed.Add(hc))
                {
                    continue;
                }
                ramCount++;
                Vector3 victim = hit.transform.position;
                // Horizontal perpendicular to the dash, flipped toward whichever side the victim
                // is on, so victims are thrown out of the path rather than across it.
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                if (Vector3.Dot(victim - transform.position, side) < 0f)
                {
                    side = -side;
                }
                // Forward, sideways and upward blended 1 : 0.8 : 0.9, then normalised.
                Vector3 knockDir = (dir + side * 0.8f + Vector3.up * 0.9f).normalized;
                // The small blast centred on the victim deals the ram damage; other enemies within
                // 1.5 units of the victim are caught too.
                new BlastAttack {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    baseDamage = damageStat * 5f,
                    baseForce = 0f,
                    bonusForce = knockDir * 2600f,
                    position = victim,
                    radius = 1.5f,
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageType = DamageTypeCombo.GenericUtility | DamageType.Stun1s | DamageType.IgniteOnHit,
                    crit = RollCrit(),
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
                BernieAssets.Fx(BernieAssets.ramImpactEffect, victim, 2f, true, knockDir);
                BernieAssets.Fx(BernieAssets.critImpactEffect, victim, 2f, true);
                BernieAssets.Shake(victim, 2.5f, 0.25f, 30f);
                BernieSound.Play("sfx_ram", victim, null, false, 1.1f, false);
                BernieAnimator.Find(gameObject)?.Recoil(0.6f);
                // Only the first ram of a dash triggers the voice line.
                if (ramCount == 1)
                {
                    gameObject.GetComponent<BernieVoiceComponent>()?.Say("vo_ram", false, 0f);
                }
                hitStop = 0.07f;
            }
        }

        public override void OnExit()
        {
            BernieAnimator.Find(gameObject)?.SetBern(false);
            // The trail is detached and stopped, then destroyed once its pointLifetime (4 s) has
            // passed, so points already laid keep burning out.
            if (trail)
            {
                trail.transform.SetParent(null, true);
                trail.active = false;
                Object.Destroy(trail.gameObject, trail.pointLifetime);
            }
            // The stop blast lands 1.5 units ahead of the feet in the dash direction, with a
            // larger radius and damage than the launch blast.
            Vector3 impact = characterBody.footPosition + dir * 1.5f;
            if (isAuthority)
            {
                BernieAssets.Fx(BernieAssets.stopEffect, impact, 9f, true);
                Blast(impact, 9f, 3f, DamageType.IgniteOnHit, 1200f);
            }
            BernieSound.Play("sfx_bernstop", impact, null, false, 1f, false);
            BernieAssets.Shake(impact, 2f, 0.3f, 40f);
            // Negative recoil throws the body forward, as if braking.
            BernieAnimator.Find(gameObject)?.Recoil(-0.8f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only death-priority states can interrupt the dash.
            return InterruptPriority.Death;
        }
    }
}
