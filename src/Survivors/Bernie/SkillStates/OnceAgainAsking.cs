/*
 * Raises the animator's asking arm with a voice line and sound on entry. It triggers Fire once 0.7
 * s in, ends the state at 1.2 s on the authority, and lowers the arm on exit.
 */
using BernieMod.Survivors.Bernie.Components;
using EntityStates;

namespace BernieMod.Survivors.Bernie.SkillStates
{
    public partial class OnceAgainAsking : BaseSkillState
    {
        private bool fired;
        private const float goldPerHealth = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (BernieDevTools.enabledDev)
            {
                Log.Info($"[skill] OnceAgainAsking enter auth={isAuthority} server={UnityEngine.Networking.NetworkServer.active}");
            }
            StartAimMode(1.2f);

            BernieAnimator.Find(gameObject)?.SetAsking(true);
            gameObject.GetComponent<BernieVoiceComponent>()?.Say("vo_ask", true, 0f);
            BernieSound.Play("sfx_arm", gameObject, false, 0.8f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Fire runs once on every instance, at 0.7 s; it sets fired.
            if (!fired && fixedAge >= 0.7f)
            {
                Fire();
            }
            // Leaving at 1.2 s gives the arm about 0.5 s after Fire before it starts lowering.
            if (isAuthority && fixedAge >= 1.2f)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Runs on any exit, so the arm also lowers if the state is interrupted.
            BernieAnimator.Find(gameObject)?.SetAsking(false);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
