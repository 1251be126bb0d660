/*
 * Builds a SkinDef for a model root from a name, an icon and renderer infos; the def is returned,
 * not registered anywhere.
 */
using RoR2;
using UnityEngine;

namespace BernieMod.Modules
{
	internal static class Skins
	{
		internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
		{
			SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
			skinDef.name = skinName;
			skinDef.nameToken = skinName;
			skinDef.icon = skinIcon;
			skinDef.rootObject = root;
			skinDef.rendererInfos = defaultRendererInfos;
			return skinDef;
		}
	}
}
