/*
 * Registers the Bernie entity-state types, the main body state and the four skill states, through
 * Modules.Content.AddEntityState.
 */
using BernieMod.Survivors.Bernie.SkillStates;

namespace BernieMod.Survivors.Bernie
{
	public static class BernieStates
	{
		public static void Init()
		{
			Modules.Content.AddEntityState(typeof(BernieMain));

			Modules.Content.AddEntityState(typeof(MittenVolley));

			Modules.Content.AddEntityState(typeof(TaxTheRich));

			Modules.Content.AddEntityState(typeof(FeelTheBern));

			Modules.Content.AddEntityState(typeof(OnceAgainAsking));
		}
	}
}
