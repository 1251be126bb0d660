using RoR2;
using UnityEngine;

namespace BernieMod.Modules.Characters
{
	/// <summary>
	/// A playable character: after the body, its display prefab is made and the survivor def is
	/// registered.
	/// </summary>
	public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
	{
		public abstract string displayPrefabName { get; }
		public abstract string survivorTokenPrefix { get; }
		public abstract UnlockableDef characterUnlockableDef { get; }
		public abstract GameObject displayPrefab { get; protected set; }

		public override void InitializeCharacter()
		{
			base.InitializeCharacter();
			InitializeDisplayPrefab();
			InitializeSurvivor();
		}

		protected abstract void InitializeDisplayPrefab();

		protected virtual void InitializeSurvivor()
		{
			Content.CreateSurvivor(bodyPrefab, displayPrefab, bodyInfo.bodyColor, survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
		}
	}
}
