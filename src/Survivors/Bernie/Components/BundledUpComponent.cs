using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace BernieMod.Survivors.Bernie.Components
{
	/// <summary>
	/// Backs the passive's "cannot be slowed": on the server, the game's slowing debuffs are
	/// cleared from the body as soon as they land.
	/// </summary>
	public class BundledUpComponent : MonoBehaviour
	{
		private static readonly BuffDef[] slows =
		{
			RoR2Content.Buffs.Slow50,
			RoR2Content.Buffs.Slow60,
			RoR2Content.Buffs.Slow80,
			RoR2Content.Buffs.ClayGoo
		};

		private CharacterBody body;

		private void Awake()
		{
			body = GetComponent<CharacterBody>();
		}

		private void FixedUpdate()
		{
			if (!NetworkServer.active || !body)
			{
				return;
			}
			foreach (BuffDef slow in slows)
			{
				if (body.HasBuff(slow))
				{
					body.ClearTimedBuffs(slow);
				}
			}
		}
	}
}
