/*
 * Fires a single mitten projectile from the aim ray, tilted 3° upward, and ends the state after a
 * short delay that shrinks with attack speed. Muzzle flash, sound, animator recoil and camera
 * recoil run on every instance, while the projectile is fired only by the authority.
 */
using BernieMod.Survivors.Bernie.Components;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.SkillStates
{
    public class MittenVolley : BaseSkillState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            if (BernieDevTools.enabledDev)
            {
                Log.Info($"[skill] MittenVolley enter auth={isAuthority} server={UnityEngine.Networking.NetworkServer.active}");
            }
            // Attack speed 1.5 gives 0.42 / 1.5 = 0.28 s.
            duration = 0.42f / attackSpeedStat;
            StartAimMode(2f);
            BernieAnimator.Find(gameObject)?.Recoil(0.5f);
            BernieSound.Play("sfx_mitten", gameObject, false, 1f, false);
            Transform muzzle = FindModelChild("MuzzleMitten");
            BernieAssets.Fx(BernieAssets.muzzleEffect, muzzle ? muzzle.position : characterBody.corePosition, 1.2f, false, GetAimRay().direction);
            AddRecoil(-0.6f, -1f, -0.3f, 0.3f);
            if (isAuthority)
            {
                Ray aim = GetAimRay();
                // Rotates the aim at most 3° toward world up; an aim already straight up stays as
                // it is.
                Vector3 up = Vector3.RotateTowards(aim.direction, Vector3.up, 3f * Mathf.Deg2Rad, 0f);
                ProjectileManager.instance.FireProjectile(BernieAssets.mittenProjectilePrefab, aim.origin, Util.QuaternionSafeLookRotation(up), gameObject, damageStat * 2.4f, 300f, RollCrit());
            }
            characterBody.AddSpreadBloom(0.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
