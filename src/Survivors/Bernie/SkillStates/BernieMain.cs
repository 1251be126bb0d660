using EntityStates;
using BernieMod.Survivors.Bernie.Components;

namespace BernieMod.Survivors.Bernie.SkillStates
{
	public class BernieMain : GenericCharacterMain
	{
		private BernieThrusterComponent thrusters;

		public override void OnEnter()
		{
			base.OnEnter();
			thrusters = GetComponent<BernieThrusterComponent>();
		}

		// The mid-air jump fires the bottom thrusters; while they are cooling down it is skipped
		// unless the body has extra jumps to spend.
		public override void ProcessJump()
		{
			if (!hasCharacterMotor || !thrusters) { base.ProcessJump(); return; }
			// A jumpCount of 1 means the ground jump is spent, so this is the first mid-air jump.
			var midAirJump = jumpInputReceived && !characterMotor.isGrounded && characterMotor.jumpCount == 1;
			if (midAirJump && !thrusters.ready)
			{
				// While the thrusters cool down, a body with extra jumps skips straight to the
				// third jump. Otherwise the input is dropped.
				if (characterBody.maxJumpCount > 2) characterMotor.jumpCount = 2; else { jumpInputReceived = false; return; }
				midAirJump = false;
			}
			var before = characterMotor.jumpCount;
			base.ProcessJump();
			// Boost only if the base actually spent a jump. A vertical speed of 15 becomes 20.25.
			if (midAirJump && characterMotor.jumpCount > before)
			{
				characterMotor.velocity.y *= 1.35f;
				thrusters.Fire();
			}
		}
	}
}
