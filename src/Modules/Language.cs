/*
 * Registers display text for language tokens through R2API's LanguageAPI. Init adds a fixed set of
 * tokens, and Add passes one token and text pair straight through.
 */
using R2API;

namespace BernieMod.Modules
{
    public static class Language
    {
        public static void Init()
        {
            // The keyword text uses the game's rich-text style tags. Its figures match the
            // solidarity buff's stat hook in BernieHooks, which adds 0.3 to the attack speed
            // multiplier and 30 armor.
            LanguageAPI.Add("KEYWORD_SOLIDARITY", "<style=cKeywordName>Solidarity</style><style=cSub> Nearby allies gain <style=cIsHealing>+30% attack speed</style> and <style=cIsHealing>+30 armor</style>.</style>");

            LanguageAPI.Add("BERNIE_SURVIVOR_NAME", "Bernie");
            LanguageAPI.Add("BERNIE_SURVIVOR_DESCRIPTION", "<style=cIsUtility>Bernie, guardian of the stolen artifact.</style>\n\nHis tax machine means the further a target's death is earned, the more money it's worth... and he carries the beaches' own artillery on his back.");

            LanguageAPI.Add("BERNIE_SURVIVOR_OUTROFLAVOR", "...and so Bernie returned home, the artifact still in his pocket.");

            LanguageAPI.Add("BERNIE_SURVIVOR_UNLOCKABLE_NAME", "Collect Himself");
            LanguageAPI.Add("BERNIE_SURVIVOR_UNLOCKABLE_ACHIEVEMENTNAME", "Bernie: Survivor");
            LanguageAPI.Add("BERNIE_SURVIVOR_UNLOCKABLE_ACHIEVEMENTDESC", "Stayed Calm!? Oh well...");
        }

        public static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}
