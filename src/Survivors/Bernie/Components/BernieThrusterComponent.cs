using RoR2;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.Components
{
	/// <summary>
	/// The chair's bottom thrusters. BernieMain fires them on the first mid-air jump; they are
	/// ready again 3 s later, as the passive text says.
	/// </summary>
	public class BernieThrusterComponent : MonoBehaviour
	{
		public const float cooldown = 3f;

		private float cooldownTimer;
		private bool thrusterJump;
		private CharacterBody body;

		public bool ready
		{
			get
			{
				return cooldownTimer <= 0f;
			}
		}

		private void Awake()
		{
			body = GetComponent<CharacterBody>();
		}

		/// <summary>Backflip, exhaust blast and sound; starts the cooldown.</summary>
		public void Fire()
		{
			cooldownTimer = cooldown;
			thrusterJump = true;
			BernieAnimator.Find(gameObject)?.Backflip();
			ModelLocator modelLocator = GetComponent<ModelLocator>();
			ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
			Transform exhaust = childLocator ? childLocator.FindChild("Exhaust") : null;
			BernieAssets.Fx(BernieAssets.thrusterEffect, exhaust ? exhaust.position : transform.position, 1f, false, Vector3.down);
			BernieSound.Play("sfx_thruster", gameObject);
		}

		private void FixedUpdate()
		{
			if (cooldownTimer > 0f)
			{
				cooldownTimer -= Time.fixedDeltaTime;
			}
			// The landing that ends a thruster jump gets a dust burst.
			if (thrusterJump && body && body.characterMotor && body.characterMotor.isGrounded)
			{
				thrusterJump = false;
				BernieAssets.Fx(BernieAssets.landEffect, body.footPosition, 1f, false);
			}
		}
	}
}
