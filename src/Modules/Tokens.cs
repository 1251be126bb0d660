/*
 * Formats a damage multiplier as styled percentage text for skill descriptions.
 */
namespace BernieMod.Modules
{
	internal static class Tokens
	{
		/// <summary>2.4 gives "<style=cIsDamage>240% damage</style>".</summary>
		public static string DamageValueText(float value)
		{
			return $"<style=cIsDamage>{value * 100f:0.##}% damage</style>";
		}
	}
}
