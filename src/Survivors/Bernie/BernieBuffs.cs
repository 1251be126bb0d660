/*
 * Creates the solidarity buff, taking its icon from the bundle or falling back to the Warbanner
 * buff's icon. BernieHooks grants the buff's stats to any body that carries it.
 */
using UnityEngine;
using RoR2;
using BernieMod.Modules;

namespace BernieMod.Survivors.Bernie
{
    public static class BernieBuffs
    {
        public static BuffDef solidarityBuff;

        public static void Init(AssetBundle assetBundle)
        {
            Sprite icon = assetBundle.LoadAsset<Sprite>("texSolidarityBuff")
                ?? LegacyResourcesAPI.Load<BuffDef>("BuffDefs/Warbanner")?.iconSprite;
            solidarityBuff = Content.CreateAndAddBuff("BernieSolidarityBuff", icon, new Color(0.85f, 0.2f, 0.2f), false, false);
        }
    }
}
