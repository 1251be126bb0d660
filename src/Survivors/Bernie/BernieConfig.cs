/*
 * Binds two audio volume entries in the Audio section, each defaulting to 1 with a range of 0 to
 * 2. Init must run before either entry is read.
 */
using BepInEx.Configuration;
using BernieMod.Modules;

namespace BernieMod.Survivors.Bernie
{
    public static class BernieConfig
    {
        public static ConfigEntry<float> voiceVolume;
        public static ConfigEntry<float> sfxVolume;

        public static void Init()
        {
            voiceVolume = Config.BindAndOptions("Audio", "Voice volume", 1f, 0f, 2f,
                "Volume of Bernie's voice lines (multiplied by the game's SFX volume)");
            sfxVolume = Config.BindAndOptions("Audio", "SFX volume", 1f, 0f, 2f,
                "Volume of Bernie's skill sounds (multiplied by the game's SFX volume)");
        }
    }
}
