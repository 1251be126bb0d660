/*
 * Registers Bernie's display strings with Language.Add, each keyed by BernieSurvivor.BERNIE_PREFIX
 * plus a suffix. The NAME, SUBTITLE, PASSIVE and skill NAME/DESCRIPTION suffixes match the tokens
 * BernieSurvivor assigns to its BodyInfo, passive and skill defs, so renaming a key on one side
 * means renaming it on the other. Damage coefficients pass through Tokens.DamageValueText, while
 * multipliers, percentages and durations are typed straight into the strings.
 */
using BernieMod.Modules;

namespace BernieMod.Survivors.Bernie
{
	public static class BernieTokens
	{
		public static void Init()
		{
			var prefix = BernieSurvivor.BERNIE_PREFIX;

			Language.Add(prefix + "NAME", "Bernie");
			Language.Add(prefix + "SUBTITLE", "The Senator from the Cold Seats");

			// Each \n\n puts a blank line between lore paragraphs.
			Language.Add(prefix + "LORE", "He did not come to the planet for glory. He came because somebody had to organize the survivors, and frankly, nobody else had brought a decent pair of mittens.\n\nWelded to a decommissioned MUL-T chassis by a sympathetic maintenance crew, the folding chair goes wherever the people need him. He does not stand up. He does not need to.");

			Language.Add(prefix + "OUTRO_FLAVOR", "...and so he left, still seated, still bundled, still asking.");
			Language.Add(prefix + "OUTRO_FAILURE", "...and so he vanished, but the movement continued.");

			// One color tag opens after the first sentence and closes before the final newline,
			// wrapping all four tips, each on its own paragraph.
			Language.Add(prefix + "DESCRIPTION",
				"Bernie is a seated, tanky organizer who gets stronger the more the rich have to lose." +
				"<color=#CCD3E0>\n\n< ! > Mitten Volley arcs over cover. Lead your shots on moving targets." +
				"\n\n< ! > Tax the Rich does far more damage to elites and bosses, and redistributes the health it drains to you and nearby allies." +
				"\n\n< ! > Feel the Bern leaves a trail of fire. Dash through crowds, not away from them." +
				"\n\n< ! > I Am Once Again Asking turns a dangerous crowd into a funding drive. Use it when you're surrounded.</color>\n");

			// The passive description below is built once, when Init runs, and shows the thruster
			// cooldown value as it stood then.
			Language.Add(prefix + "PASSIVE_NAME", "Bundled Up");
			// The cooldown is read from the thrusters. The armor and freeze claims rely on bodyInfo
			// and on SetStateOnHurt.canBeFrozen.
			Language.Add(prefix + "PASSIVE_DESCRIPTION", $"Bernie dressed for the weather. He <style=cIsUtility>cannot be frozen or slowed</style> and has <style=cIsHealing>+20 armor</style>. His chair has <style=cIsUtility>bottom thrusters</style>: jump again in mid-air to rocket upward in a backflip (every {Components.BernieThrusterComponent.cooldown} seconds).");

			Language.Add(prefix + "PRIMARY_MITTEN_NAME", "Mitten Volley");
			// Only the 2.4 coefficient goes through DamageValueText; the rest of the sentence is
			// fixed text.
			Language.Add(prefix + "PRIMARY_MITTEN_DESCRIPTION", "Launch a hand-knit mitten in an arc that bursts for " + Tokens.DamageValueText(2.4f) + ".");

			Language.Add(prefix + "SECONDARY_TAX_NAME", "Tax the Rich");
			// Interpolated floats use the current culture: {1.6f} becomes "1,6" where commas are
			// decimal separators.
			Language.Add(prefix + "SECONDARY_TAX_DESCRIPTION", $"Hold to drain a target for {Tokens.DamageValueText(3f)} per second. Deals <style=cIsDamage>{1.6f}x damage</style> to <style=cIsDamage>elites</style> and <style=cIsDamage>{1.3f}x</style> to <style=cIsDamage>bosses</style>. <style=cIsHealing>Redistribute 30% of the damage</style> as healing to you and nearby allies.");

			Language.Add(prefix + "UTILITY_BERN_NAME", "Feel the Bern");
			// Two separate coefficients: 5 for the ram hit and 3 for the skid stop.
			Language.Add(prefix + "UTILITY_BERN_DESCRIPTION", "<style=cIsDamage>Stunning</style>. <style=cIsDamage>Ignite</style>. Fire the chair rockets and <style=cIsUtility>ram forward</style>, smashing enemies aside for " + Tokens.DamageValueText(5f) + " and skidding to a fiery stop for " + Tokens.DamageValueText(3f) + ". Leaves a burning trail.");

			// The skill def in BernieSurvivor also lists the KEYWORD_STUNNING and
			// KEYWORD_SOLIDARITY tokens, which this method does not register.
			Language.Add(prefix + "SPECIAL_ASK_NAME", "I Am Once Again Asking");
			// The numbers here are text only and are not read from any buff.
			Language.Add(prefix + "SPECIAL_ASK_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Ask for support. Nearby enemies are stunned and take {Tokens.DamageValueText(4f)}, and each one <style=cIsUtility>donates gold</style>. Allies in range gain <style=cIsDamage>Solidarity</style>: +30% attack speed and +30 armor for 8 seconds.");
		}
	}
}
