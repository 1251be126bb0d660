/*
 * Optional debug hotkeys. Init reads a config flag and, only when it is on, creates a persistent
 * object carrying this component. Update then submits console commands for each key pressed.
 * enabledDev also gates extra logging in BernieHooks.
 */
using UnityEngine;
using RoR2;
using static BernieMod.Modules.Config;

namespace BernieMod.Survivors.Bernie
{
    public class BernieDevTools : MonoBehaviour
    {
        public static bool enabledDev;

        public static void Init()
        {
            // The flag's value is read once here, at Init.
            enabledDev = MyConfig.Bind("Dev", "Enable dev hotkeys", false, "F5 god+no spawns, F6 lemurians, F7 fire beetles, F8 kill all, F9 money, F10 braindead elite golem, F11 braindead lemurians (needs DebugToolkit)").Value;
            if (!enabledDev)
            {
                return;
            }
            GameObject go = new GameObject("BernieDevTools");
            // DontDestroyOnLoad keeps the hotkeys working across scene loads.
            DontDestroyOnLoad(go);
            go.AddComponent<BernieDevTools>();
            Log.Info("BernieDevTools enabled");
        }

        /// <summary>
        /// One entry may hold several commands separated by ';'. Update splits them, trims each and
        /// submits them in order.
        /// </summary>
        private static readonly (KeyCode key, string cmd)[] binds =
        {
            (KeyCode.F5, "god 1; no_enemies 1; stage1_pod 0"),
            (KeyCode.F6, "spawn_ai LemurianMaster 3"),
            (KeyCode.F7, "spawn_ai BeetleMaster 2 Fire"),
            (KeyCode.F8, "kill_all"),
            (KeyCode.F9, "give_money 200"),
            (KeyCode.F10, "spawn_ai GolemMaster 1 Lightning 1"),
            (KeyCode.F11, "spawn_ai LemurianMaster 5 None 1"),
            (KeyCode.F12, "time_scale 0.3"),
            (KeyCode.F4, "time_scale 1"),
            (KeyCode.F3, "next_stage golemplains"),
            (KeyCode.Insert, "spawn_ai BeetleMaster 4; spawn_ai LemurianMaster 3"),
        };

        private void Update()
        {
            foreach ((KeyCode key, string cmd) in binds)
            {
                if (!Input.GetKeyDown(key))
                {
                    continue;
                }
                // Commands are sent as the first local player. If no local player or no console
                // exists, the key press is ignored.
                NetworkUser user = NetworkUser.readOnlyLocalPlayersList.Count > 0 ? NetworkUser.readOnlyLocalPlayersList[0] : null;
                if (user && RoR2.Console.instance)
                {
                    foreach (string c in cmd.Split(';'))
                    {
                        Log.Info("dev cmd: " + c.Trim());
                        RoR2.Console.instance.SubmitCmd(user, c.Trim(), false);
                    }
                }
            }
        }
    }
}
