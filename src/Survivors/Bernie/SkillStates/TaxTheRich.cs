/*
 * A held beam that drains the chosen enemy. Each fixed step picks a target, preferring the
 * healthiest live enemy in a narrow aim cone and otherwise the nearest one close by. Every 0.2 s a
 * small bullet hits that target on the authority. A world-space LineRenderer draws the beam each
 * frame while there is a target, and a looping sound plays until exit. The state ends after 3 s,
 * or once the key is released after at least 0.3 s.
 */
using BernieMod.Survivors.Bernie.Components;
using static BernieMod.Survivors.Bernie.BernieAudioEngine;
using EntityStates;
using RoR2;
using System.Linq;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.SkillStates
{
    public class TaxTheRich : BaseSkillState
    {
        private float tickTimer;
        private HurtBox target;
        private LineRenderer line;
        private Transform muzzle;
        private Voice loop;

        public override void OnEnter()
        {
            base.OnEnter();
            if (BernieDevTools.enabledDev)
            {
                Log.Info($"[skill] TaxTheRich enter auth={isAuthority} server={UnityEngine.Networking.NetworkServer.active}");
            }
            StartAimMode(1f);
            muzzle = FindModelChild("MuzzleDish");
            if (!muzzle)
            {
                muzzle = transform;
            }
            // The beam object is not parented to the character, so OnExit must destroy it.
            GameObject beam = new GameObject("BernieTaxBeam");
            line = beam.AddComponent<LineRenderer>();
            line.material = BernieAssets.taxBeamMaterial;
            line.positionCount = 2;
            line.widthMultiplier = 0.3f;
            line.numCapVertices = 4;
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(new Color(1f, 0.85f, 0.2f), 0f), new GradientColorKey(new Color(0.3f, 1f, 0.35f), 1f) },
                      new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0.9f, 1f) });
            line.colorGradient = g;
            // Hidden until Update finds a target.
            line.enabled = false;
            // The returned voice is kept so OnExit can stop the loop.
            loop = BernieSound.Play("sfx_tax", gameObject, false, 1f, true);
            gameObject.GetComponent<BernieVoiceComponent>()?.Say("vo_tax", false, 0f);
        }

        private HurtBox FindTarget(Ray aim)
        {
            BullseyeSearch cone = new BullseyeSearch();
            cone.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            cone.filterByLoS = true;
            cone.searchOrigin = aim.origin;
            cone.searchDirection = aim.direction;
            cone.sortMode = BullseyeSearch.SortMode.Angle;
            cone.maxDistanceFilter = 45f;
            // Cone of 20° around the aim out to 45 units. Among live hits the highest combined max
            // health wins, not the nearest or most centred.
            cone.maxAngleFilter = 20f;
            cone.RefreshCandidates();
            cone.FilterOutGameObject(gameObject);
            HurtBox found = cone.GetResults().Where(h => h && h.healthComponent && h.healthComponent.alive)
                .OrderByDescending(h => h.healthComponent.fullCombinedHealth).FirstOrDefault();
            if (found)
            {
                return found;
            }
            // Fallback when nothing is in the cone: any live enemy within 8 units of the core, in
            // any direction, nearest first. Returns null if none.
            BullseyeSearch point = new BullseyeSearch();
            point.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            point.filterByLoS = true;
            point.searchOrigin = characterBody.corePosition;
            point.searchDirection = aim.direction;
            point.sortMode = BullseyeSearch.SortMode.Distance;
            point.maxDistanceFilter = 8f;
            point.maxAngleFilter = 180f;
            point.RefreshCandidates();
            point.FilterOutGameObject(gameObject);
            return point.GetResults().FirstOrDefault(h => h && h.healthComponent && h.healthComponent.alive);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f);
            Ray aim = GetAimRay();
            // The target is re-picked every step on every instance, so the beam can jump between
            // enemies.
            target = FindTarget(aim);
            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f)
            {
                // Adding the period, rather than resetting to it, keeps ticks on a 0.2 s grid even
                // when no target is present.
                tickTimer += 0.2f;
                if (target)
                {
                    BernieAnimator.Find(gameObject)?.Recoil(0.12f);
                    if (isAuthority)
                    {
                        FireTick(aim.origin);
                    }
                }
            }
            // The 0.3 s minimum stops a quick tap from ending the beam before its first ticks.
            if (isAuthority && (fixedAge >= 3f || (!inputBank.skill2.down && fixedAge > 0.3f)))
            {
                if (BernieDevTools.enabledDev)
                {
                    Log.Info($"[skill] TaxTheRich exit age={fixedAge:F2} held={inputBank.skill2.down} target={(target ? target.healthComponent.name : "none")}");
                }
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Requires a non-null target and is only called when there is one. Five ticks per second
        /// at 0.6 times damage give 3 times damage per second.
        /// </summary>
        private void FireTick(Vector3 origin)
        {
            BulletAttack tax = new BulletAttack();
            tax.owner = gameObject;
            tax.weapon = gameObject;
            tax.origin = origin;
            // Aims straight at the target's position with zero spread, so the beam does not depend
            // on where the crosshair is.
            tax.aimVector = (target.transform.position - origin).normalized;
            tax.minSpread = 0f;
            tax.maxSpread = 0f;
            tax.bulletCount = 1u;
            tax.damage = damageStat * 3f / 5f;
            tax.procCoefficient = 0.35f;
            tax.force = 0f;
            tax.isCrit = RollCrit();
            tax.falloffModel = BulletAttack.FalloffModel.None;
            tax.maxDistance = 50f;
            tax.radius = 1f;
            tax.smartCollision = true;
            tax.hitMask = LayerIndex.CommonMasks.bullet;
            tax.stopperMask = LayerIndex.CommonMasks.bullet;
            tax.damageType = DamageTypeCombo.GenericSecondary;
            R2API.DamageAPI.AddModdedDamageType(tax, BernieAssets.taxDamageType);
            tax.Fire();
        }

        public override void Update()
        {
            base.Update();
            if (!line)
            {
                return;
            }
            // Visibility follows the target chosen in the latest FixedUpdate.
            line.enabled = target;
            if (target)
            {
                line.SetPosition(0, muzzle.position);
                line.SetPosition(1, target.transform.position);
                // Pulses between 0.17 and 0.33, overriding the 0.3 set in OnEnter.
                line.widthMultiplier = 0.25f + 0.08f * Mathf.Sin(Time.time * 30f);
            }
        }

        public override void OnExit()
        {
            if (line)
            {
                Object.Destroy(line.gameObject);
            }
            BernieSound.Stop(loop);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
