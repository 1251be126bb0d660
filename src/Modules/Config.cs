using BepInEx.Configuration;

namespace BernieMod.Modules
{
	public static class Config
	{
		/// <summary>The plugin's own config file, BepInEx/config/[MODUID].cfg.</summary>
		public static ConfigFile MyConfig => BerniePlugin.instance.Config;

		/// <summary>
		/// Binds a float setting whose value is kept within min and max.
		/// </summary>
		public static ConfigEntry<float> BindAndOptions(string section, string name, float defaultValue, float min, float max, string description)
		{
			return MyConfig.Bind(section, name, defaultValue,
				new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
		}
	}
}
