/*
 * Plugin entry point. On load it records the singleton and sets up logging and the language
 * tokens. It then builds the survivor and, last, the content packs.
 */
using BepInEx;
using R2API.Utils;
using BernieMod.Survivors.Bernie;
using BernieMod.Modules;

namespace BernieMod
{
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class BerniePlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.sytezo.BernieMod";
        public const string MODNAME = "BernieMod";
        public const string MODVERSION = "1.0.0";

        public const string DEVELOPER_PREFIX = "SYTEZO";

        public static BerniePlugin instance;
        private void Awake()
        {
            instance = this;
            // Logging is set up first so that every later initialization step can write to the
            // log.
            Log.Init(Logger);
            Modules.Language.Init();
            
            new BernieSurvivor().Initialize();

            // Content packs are initialized only after the survivor has been built.
            ContentPacks contentPacks = new ContentPacks();
            contentPacks.Initialize();
        }
    }
}
