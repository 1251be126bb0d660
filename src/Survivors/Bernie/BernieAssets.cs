/*
 * Loads and configures Bernie's shared assets. Init reserves the tax damage type and initializes
 * sound. It fetches the game's effect prefabs, resolves the beam material with a fallback, adjusts
 * the knit material and finally builds the mitten projectile, which depends on the bundle and
 * impact effect set earlier in Init. Fx and Shake spawn effects and camera shakes at a position.
 * MittenImpactSound and MittenSpin are attached to the projectile and to its ghost.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.Projectile;
using R2API;
using BernieMod.Modules;

namespace BernieMod.Survivors.Bernie
{
    public static class BernieAssets
    {
        public static GameObject mittenProjectilePrefab;
        public static GameObject fireTrailPrefab;
        public static GameObject askBlastEffect;
        public static GameObject mittenImpactEffect;
        public static Material taxBeamMaterial;
        public static GameObject ramImpactEffect;

        public static GameObject launchEffect;
        public static GameObject stopEffect;
        public static GameObject thrusterEffect;
        public static GameObject landEffect;
        public static GameObject muzzleEffect;
        public static GameObject coinEffect;
        public static GameObject critImpactEffect;

        /// <summary>
        /// Reserved once in Init. BernieHooks checks incoming damage for this type to apply the tax
        /// multipliers and healing.
        /// </summary>
        public static DamageAPI.ModdedDamageType taxDamageType;

        /// <summary>
        /// Stored so that CreateMittenProjectile, which Init calls after setting this field, can
        /// load the ghost from the same bundle.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;
            taxDamageType = DamageAPI.ReserveDamageType();
            BernieSound.Init();

            fireTrailPrefab        = LegacyResourcesAPI.Load<GameObject>("Prefabs/FireTrail");
            askBlastEffect         = LoadGame<GameObject>("Prefabs/Effects/ImpactEffects/ExplosionVFX", "RoR2/Base/Common/VFX/OmniExplosionVFX.prefab");
            mittenImpactEffect     = LoadGame<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick", "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab");
            ramImpactEffect        = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/KnockBackHitEnemiesImpact");
            critImpactEffect       = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/ImpactCrowbar");

            launchEffect    = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/ExplosionVFX");
            stopEffect      = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/IgniteExplosionVFX");
            thrusterEffect  = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/BoostJumpEffect");
            landEffect      = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact");
            muzzleEffect    = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MuzzleFlashes/MuzzleflashFireMeatBall");
            coinEffect      = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CoinImpact");
            Log.Info($"effects: ram={ramImpactEffect} launch={launchEffect} stop={stopEffect} thruster={thrusterEffect} land={landEffect} muzzle={muzzleEffect} coin={coinEffect} mittenImpact={mittenImpactEffect}");

            taxBeamMaterial = assetBundle.LoadAsset<Material>("matTaxBeam");
            // When the bundle lacks matTaxBeam, the material is taken from the Golem tracer's
            // LineRenderer. If that tracer or renderer is absent, taxBeamMaterial stays null.
            if (!taxBeamMaterial)
            {
                GameObject tracer = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGolem");
                LineRenderer lr = tracer ? tracer.GetComponentInChildren<LineRenderer>() : null;
                taxBeamMaterial = lr ? lr.sharedMaterial : null;
                Log.Warning("matTaxBeam missing from bundle; using tracer material " + taxBeamMaterial);
            }

            Material knit = assetBundle.LoadAsset<Material>("matKnit");
            if (knit)
            {
                // In Unity's CullMode values, 0 is Off. A shader that reads _Cull therefore draws
                // both faces of the knit mesh.
                knit.SetFloat("_Cull", 0f);
            }

            // Called last because it reads mittenImpactEffect and _assetBundle, both set above.
            CreateMittenProjectile();
        }

        /// <summary>
        /// Returns silently for a null prefab, so callers can pass effects that failed to load.
        /// Rotation is set only when forward is given; otherwise the default rotation of EffectData
        /// is kept.
        /// </summary>
        public static void Fx(GameObject prefab, Vector3 pos, float scale = 1f, bool transmit = true, Vector3? forward = null)
        {
            if (!prefab)
            {
                return;
            }
            EffectData data = new EffectData
            {
                origin = pos,
                scale = scale
            };
            if (forward.HasValue)
            {
                data.rotation = Util.QuaternionSafeLookRotation(forward.Value);
            }
            EffectManager.SpawnEffect(prefab, data, transmit);
        }

        /// <summary>
        /// The wave has a fixed 30 Hz frequency, so callers choose only its strength, length and
        /// reach.
        /// </summary>
        public static void Shake(Vector3 pos, float amplitude, float duration = 0.3f, float radius = 40f)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(pos, new Wave
            {
                amplitude = amplitude,
                frequency = 30f,
                cycleOffset = 0f
            }, duration, radius, true);
        }

        /// <summary>
        /// Tries the legacy resource path first and turns to Addressables only when that path
        /// returns null. WaitForCompletion blocks until the asset has loaded. Exceptions from the
        /// addressable load are logged rather than thrown, so the result can be null and callers
        /// must check it.
        /// </summary>
        private static T LoadGame<T>(string legacyPath, string addressKey) where T : Object
        {
            T asset = LegacyResourcesAPI.Load<T>(legacyPath);
            if (asset)
            {
                return asset;
            }
            try
            {
                asset = Addressables.LoadAssetAsync<T>(addressKey).WaitForCompletion();
            }
            catch (System.Exception e)
            {
                Log.Warning("addressable " + addressKey + ": " + e.Message);
            }
            if (!asset)
            {
                Log.Warning("could not load " + legacyPath + " / " + addressKey);
            }
            return asset;
        }

        private static void CreateMittenProjectile()
        {
            GameObject source = LoadGame<GameObject>("Prefabs/Projectiles/ToolbotGrenadeLauncherProjectile", "RoR2/Base/Toolbot/ToolbotGrenadeLauncherProjectile.prefab")
                ?? LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile");
            // The clone is a separate prefab, so the edits below leave the source grenade
            // unchanged.
            mittenProjectilePrefab = PrefabAPI.InstantiateClone(source, "BernieMittenProjectile", true);

            ProjectileSimple ps = mittenProjectilePrefab.GetComponent<ProjectileSimple>();
            if (ps)
            {
                // Launches at 70 and expires after 6 seconds.
                ps.desiredForwardSpeed = 70f;
                ps.lifetime = 6f;
            }
            Rigidbody rb = mittenProjectilePrefab.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.useGravity = true;
            }
            AntiGravityForce ag = mittenProjectilePrefab.GetComponent<AntiGravityForce>();
            if (ag)
            {
                ag.antiGravityCoefficient = 0.45f;
            }
            ProjectileImpactExplosion boom = mittenProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (boom)
            {
                // The blast covers a 4.5 radius at a damage coefficient of 1.0 with no falloff, so
                // every target inside it takes the same damage. It detonates on contact with an
                // enemy or the world, or after 6 seconds.
                boom.blastRadius = 4.5f;
                boom.blastDamageCoefficient = 1.0f;
                boom.falloffModel = BlastAttack.FalloffModel.None;
                boom.destroyOnEnemy = true;
                boom.destroyOnWorld = true;
                boom.lifetime = 6f;
                if (mittenImpactEffect)
                {
                    boom.impactEffect = mittenImpactEffect;
                }
            }
            ProjectileController pc = mittenProjectilePrefab.GetComponent<ProjectileController>();
            // The ghost is replaced only when the bundle contains BernieMittenGhost; otherwise the
            // ghost of the cloned source remains. MittenSpin is added only if the ghost lacks one.
            if (_assetBundle.LoadAsset<GameObject>("BernieMittenGhost"))
            {
                GameObject ghost = Asset.CreateProjectileGhostPrefab(_assetBundle, "BernieMittenGhost");
                if (!ghost.GetComponent<MittenSpin>())
                {
                    ghost.AddComponent<MittenSpin>();
                }
                pc.ghostPrefab = ghost;
            }
            // The start sound is cleared; the mitten's sound instead plays when the projectile
            // object is destroyed, through MittenImpactSound.
            pc.startSound = "";
            mittenProjectilePrefab.AddComponent<MittenImpactSound>();

            Content.AddProjectilePrefab(mittenProjectilePrefab);
        }
    }

    /// <summary>
    /// OnDestroy also runs when the projectile expires or its scene unloads. The Run and Stage
    /// check skips the sound whenever no run or stage exists.
    /// </summary>
    public class MittenImpactSound : MonoBehaviour
    {
        private void OnDestroy()
        {
            if (Run.instance && Stage.instance)
            {
                BernieSound.Play("sfx_mitten_hit", transform.position, null, false, 0.8f);
            }
        }
    }

    /// <summary>
    /// Spins the ghost's first child, or the ghost itself if it has no children. The rate is 720
    /// degrees per second about local X (two turns) and 90 degrees per second about Y, scaled by
    /// deltaTime so it does not depend on frame rate.
    /// </summary>
    public class MittenSpin : MonoBehaviour
    {
        private Transform mesh;
        private void Awake()
        {
            mesh = transform.childCount > 0 ? transform.GetChild(0) : transform;
        }

        private void Update()
        {
            mesh.Rotate(720f * Time.deltaTime, 90f * Time.deltaTime, 0f, Space.Self);
        }
    }
}
