// Stand-in for Risk of Rain 2's EntityStates: the base states the plugin's skill states derive
// from, the character main state that moves, jumps and activates skills from the input bank, and
// the idle, spawn and stun states.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
	public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

	[Serializable]
	public struct SerializableEntityStateType
	{
		public Type stateType;
		public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
	}

	public class EntityState
	{
		public EntityStateMachine outer;
		protected float fixedAge;
		protected float age;

		protected GameObject gameObject => outer.gameObject;
		protected Transform transform => outer.transform;
		/// <summary>
		/// Always true here; in the game it holds only where this client has authority over the
		/// object.
		/// </summary>
		protected bool isAuthority => true;
		protected T GetComponent<T>() => outer.GetComponent<T>();
		protected CharacterBody characterBody => GetComponent<CharacterBody>();
		protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
		protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
		protected InputBankTest inputBank => GetComponent<InputBankTest>();
		protected SkillLocator skillLocator => GetComponent<SkillLocator>();
		protected ModelLocator modelLocator => GetComponent<ModelLocator>();

		public virtual void OnEnter() { }
		public virtual void OnExit() { }
		public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
		public virtual void Update() => age += Time.deltaTime;
		public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

		protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

		protected Transform FindModelChild(string childName)
		{
			var model = GetModelTransform();
			var locator = model ? model.GetComponent<ChildLocator>() : null;
			return locator ? locator.FindChild(childName) : null;
		}

		protected TeamIndex GetTeam() => GetComponent<TeamComponent>() ? GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
	}

	public class BaseState : EntityState
	{
		protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

		public override void OnEnter()
		{
			var body = characterBody;
			if (!body) return;
			attackSpeedStat = body.attackSpeed;
			damageStat = body.damage;
			critStat = body.crit;
			moveSpeedStat = body.moveSpeed;
		}

		protected bool RollCrit() => Util.CheckRoll(critStat);
		protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);

		/// <summary>Turns the body to face the aim.</summary>
		protected void StartAimMode(float duration = 2f, bool snap = false)
		{
			// Here duration and snap are ignored and the body turns once, whereas the game also
			// keeps it aiming for the given duration.
			if (characterDirection && inputBank) characterDirection.forward = inputBank.aimDirection;
		}

		/// <summary>
		/// Empty here, while the game kicks the camera by the given amounts.
		/// </summary>
		protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
	}

	public class BaseSkillState : BaseState
	{
		public GenericSkill activatorSkillSlot;
	}

	public class Idle : EntityState { }

	public class BaseCharacterMain : BaseState
	{
		protected bool hasCharacterMotor => characterMotor;
	}

	/// <summary>Moves from the input bank, jumps, and activates the four skills from their buttons.</summary>
	public class GenericCharacterMain : BaseCharacterMain
	{
		protected bool jumpInputReceived;

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!inputBank) return;
			jumpInputReceived = inputBank.jump.justPressed;
			if (hasCharacterMotor) characterMotor.moveDirection = inputBank.moveVector;
			ProcessJump();
			var skills = skillLocator;
			if (!skills) return;
			Handle(skills.primary, inputBank.skill1);
			Handle(skills.secondary, inputBank.skill2);
			Handle(skills.utility, inputBank.skill3);
			Handle(skills.special, inputBank.skill4);
		}

		private static void Handle(GenericSkill skill, ButtonState button)
		{
			if (skill && skill.skillDef && button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
		}

		public virtual void ProcessJump()
		{
			if (!hasCharacterMotor || !jumpInputReceived || !characterBody || characterMotor.jumpCount >= characterBody.maxJumpCount) return;
			characterMotor.Motor.ForceUnground();
			characterMotor.velocity.y = characterBody.jumpPower;
			characterMotor.jumpCount++;
			Stubs.Game.Print($"{characterBody.name} jumps ({characterMotor.jumpCount}/{characterBody.maxJumpCount})");
		}

		public override void OnExit()
		{
			if (hasCharacterMotor) characterMotor.moveDirection = Vector3.zero;
		}
	}

	public class SpawnTeleporterState : BaseState
	{
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= 0.5f) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
	}

	public class StunState : BaseState
	{
		public float stunDuration = 1f;

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= stunDuration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
	}
}
