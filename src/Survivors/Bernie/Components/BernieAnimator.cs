/*
 * Procedurally poses the chassis, body, head and a hidden "AskArm" on top of whatever the model
 * already does. Awake finds the parts by name and records their rest poses relative to the model
 * root, and Start links to the character's motor and input. Skill states reach the instance
 * through Find and only set targets or impulses through the public methods. LateUpdate then turns
 * those values, plus velocity, acceleration and aim, into springs, fades and easings, and writes
 * final world positions and rotations every frame.
 */
using RoR2;
using UnityEngine;

namespace BernieMod.Survivors.Bernie.Components
{
    /// <summary>
    /// Every effect is an offset from the rest pose captured in Awake, so the rest pose must be the
    /// model's neutral pose when Awake runs.
    /// </summary>
    public class BernieAnimator : MonoBehaviour
    {
        private Transform chassis;
        private Transform body;
        private Transform head;
        private Transform arm;
        private Vector3 chassisPos;
        private Vector3 bodyPos;
        private Quaternion chassisRot;
        private Quaternion bodyRot;
        private Quaternion headRot;
        private Quaternion armRot;
        /// <summary>
        /// Pivot, in model-root space, that the backflip rotates the chassis and body around.
        /// </summary>
        private static readonly Vector3 flipPivot = new Vector3(0f, 1.1f, 0f);
        private CharacterBody charBody;
        private CharacterMotor motor;
        private InputBankTest input;
        private Vector3 lastVel;
        private Vector3 smoothAccel;
        private float recoil;
        private float recoilVel;
        private float hop;
        /// <summary>
        /// Below zero means no flip is playing; Backflip sets it to zero to start one.
        /// </summary>
        private float flipTime = -1f;
        private float askWeight;
        private float askTarget;
        private float headYaw;
        private float headPitch;
        private float headYawVel;
        private float headPitchVel;
        private float fidgetTimer = 3f;
        private float fidgetYaw;
        private float fidgetTarget;
        private float treadPhase;
        private float bernBoost;
        private Quaternion armRestLocal;
        private Vector3 armRestScale;

        /// <summary>
        /// True when Start found no CharacterBody, for example when there is no CharacterModel or
        /// it has no body; such a model has no motor or input and fidgets its head at full
        /// strength.
        /// </summary>
        public bool isDisplay
        {
            get
            {
                return !charBody;
            }
        }

        private void Awake()
        {
            // Passing true includes inactive children, so an arm that LateUpdate has deactivated
            // can still be found. If two parts share a name, the last one found wins.
            Transform[] parts = GetComponentsInChildren<Transform>(true);
            foreach (Transform t in parts)
            {
                if (t.name == "Chassis" && t.GetComponent<MeshRenderer>())
                {
                    chassis = t;
                }
                else if (t.name == "Body" && t.GetComponent<MeshRenderer>())
                {
                    body = t;
                }
                else if (t.name == "Head" && t.GetComponent<MeshRenderer>())
                {
                    head = t;
                }
                else if (t.name == "AskArm")
                {
                    arm = t;
                }
            }
            // Rotations are stored relative to the root's rotation at this moment, so LateUpdate
            // can rebuild world rotations as root * offset * rest.
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            if (chassis)
            {
                chassisPos = transform.InverseTransformPoint(chassis.position);
                chassisRot = inv * chassis.rotation;
            }
            if (body)
            {
                bodyPos = transform.InverseTransformPoint(body.position);
                bodyRot = inv * body.rotation;
            }
            if (head)
            {
                headRot = inv * head.rotation;
            }
            if (arm)
            {
                armRot = inv * arm.rotation;
                armRestLocal = arm.localRotation;
                armRestScale = arm.localScale;
            }
        }

        private void Start()
        {
            CharacterModel cm = GetComponent<CharacterModel>();
            charBody = cm ? cm.body : null;
            if (charBody)
            {
                motor = charBody.characterMotor;
                input = charBody.inputBank;
            }
        }

        /// <summary>
        /// Goes from a body object through its ModelLocator to the model; returns null if the
        /// object, locator or model is missing, which is why callers use ?.
        /// </summary>
        public static BernieAnimator Find(GameObject bodyObject)
        {
            ModelLocator ml = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            if (!ml || !ml.modelTransform)
            {
                return null;
            }
            return ml.modelTransform.GetComponent<BernieAnimator>();
        }

        /// <summary>
        /// Adds velocity to the damped recoil spring rather than setting a position, so repeated
        /// calls stack. A negative amount kicks the spring the other way.
        /// </summary>
        public void Recoil(float amount = 1f)
        {
            recoilVel += amount * 14f;
        }

        /// <summary>
        /// Hop decays linearly from 1 to 0 over 0.4 s in LateUpdate.
        /// </summary>
        public void Hop()
        {
            hop = 1f;
        }

        public void SetAsking(bool asking)
        {
            askTarget = asking ? 1f : 0f;
        }

        public void SetBern(bool on)
        {
            bernBoost = on ? 1f : 0f;
        }

        public void Backflip()
        {
            flipTime = 0f;
        }

        private void LateUpdate()
        {
            // Without both a body and a chassis nothing is posed, including the head and arm.
            if (!body || !chassis)
            {
                return;
            }
            // The floor on dt keeps the acceleration division from dividing by zero on a
            // zero-length frame.
            float dt = Mathf.Max(Time.deltaTime, 1e-4f);
            float t = Time.time;

            Vector3 vel = motor ? motor.velocity : Vector3.zero;
            Vector3 localVel = transform.InverseTransformDirection(vel);
            Vector3 accel = (vel - lastVel) / dt;
            lastVel = vel;
            // Exponential smoothing with rate 8 per second, so the result does not depend on frame
            // rate; it removes frame-to-frame jitter in the lean.
            smoothAccel = Vector3.Lerp(smoothAccel, transform.InverseTransformDirection(accel), 1f - Mathf.Exp(-8f * dt));
            float speed = new Vector2(localVel.x, localVel.z).magnitude;
            // Normalised speed: 3.5 units/s gives 0.5, and 7 or more gives 1.
            float moving = Mathf.Clamp01(speed / 7f);
            bool grounded = !motor || motor.isGrounded;

            // Semi-implicit Euler on a spring with stiffness 180 and damping 18, which is slightly
            // underdamped, so a recoil kick overshoots once and settles in roughly half a second.
            recoilVel += ((-recoil * 180f) - recoilVel * 18f) * dt;
            recoil += recoilVel * dt;
            hop = Mathf.MoveTowards(hop, 0f, dt * 2.5f);
            askWeight = Mathf.MoveTowards(askWeight, askTarget, dt * 3f);
            Quaternion flip = Quaternion.identity;
            if (flipTime >= 0f)
            {
                flipTime += dt;
                float dur = 0.65f;
                float k = Mathf.Clamp01(flipTime / dur);
                // Smoothstep easing, so the 360° turn starts and ends slowly over 0.65 s.
                float sk = k * k * (3f - 2f * k);
                flip = Quaternion.Euler(-360f * sk, 0f, 0f);
                if (k >= 1f)
                {
                    flipTime = -1f;
                }
            }
            // At speed 7 the phase advances 22.4 per second, so the tread bounce runs at 22.4 Hz;
            // standing still freezes it.
            treadPhase += speed * dt * 3.2f;

            // The second term is a fast rumble that also plays during the dash because bernBoost
            // is added, even at zero speed.
            float bounce = Mathf.Sin(treadPhase * 6.283f) * 0.012f * moving + Mathf.Sin(t * 41f) * 0.004f * (moving + bernBoost);
            float chassisPitch = Mathf.Clamp(-smoothAccel.z * 0.25f, -6f, 6f) + (grounded ? 0f : -6f) + recoil * 3f;
            float chassisRoll = Mathf.Clamp(smoothAccel.x * 0.2f, -5f, 5f);
            // The offset from the pivot is rotated by the flip and the pivot added back, so the
            // part swings around flipPivot instead of its own origin.
            chassis.position = transform.TransformPoint(flipPivot + flip * (chassisPos + new Vector3(0f, bounce + hop * 0.05f, 0f) - flipPivot));
            chassis.rotation = transform.rotation * flip * Quaternion.Euler(chassisPitch, 0f, chassisRoll) * chassisRot;

            float idlePitch = Mathf.Sin(t * 1.3f) * 0.8f;
            // The body exaggerates the chassis lean and adds posture terms: recoil tips it back 9°
            // per unit, asking leans it 6°, and the dash tilts it -8°.
            float bodyPitch = Mathf.Clamp(-smoothAccel.z * 0.5f, -10f, 8f) - recoil * 9f + idlePitch * 0.5f + (grounded ? 0f : -5f) + askWeight * 6f - bernBoost * 8f;
            float bodyRoll = Mathf.Clamp(smoothAccel.x * 0.4f, -8f, 8f) + Mathf.Sin(treadPhase * 3.1f) * 1.2f * moving;
            float bodyY = bounce * 1.4f + idlePitch * 0.004f + hop * 0.08f;
            body.position = transform.TransformPoint(flipPivot + flip * (bodyPos + new Vector3(0, bodyY, -recoil * 0.06f) - flipPivot));
            // Kept separate so the head inherits the body's tilt and flip.
            Quaternion bodyRotT = flip * Quaternion.Euler(bodyPitch, 0f, bodyRoll);
            body.rotation = transform.rotation * bodyRotT * bodyRot;

            float targetYaw = 0f;
            float targetPitch = 0f;
            if (input)
            {
                Vector3 aimLocal = transform.InverseTransformDirection(input.aimDirection);
                // Aim becomes head angles in model space. Pitch is halved then clamped: aiming 30°
                // up gives asin 30°, halved and negated to -15°, clamped to -14°.
                targetYaw = Mathf.Clamp(Mathf.Atan2(aimLocal.x, aimLocal.z) * Mathf.Rad2Deg, -40f, 40f);
                targetPitch = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aimLocal.y, -1f, 1f)) * Mathf.Rad2Deg * 0.5f, -14f, 14f);
            }
            fidgetTimer -= dt;
            if (fidgetTimer <= 0f)
            {
                fidgetTimer = Random.Range(2.5f, 6f);
                // Half of the picks return the head to centre; the others choose a random yaw
                // within ±25°.
                fidgetTarget = Random.value < 0.5f ? 0f : Random.Range(-25f, 25f);
            }
            fidgetYaw = Mathf.MoveTowards(fidgetYaw, fidgetTarget, dt * 60f);
            // A displayed model fidgets fully. In play, fidget fades with speed and is 0 from half
            // speed (3.5 units/s) upward, with a maximum of 0.35 at rest.
            float showIdle = isDisplay ? 1f : Mathf.Clamp01(1f - moving * 2f) * 0.35f;
            targetYaw += fidgetYaw * showIdle;
            targetPitch += askWeight * -8f + Mathf.Sin(t * 0.7f) * 1.5f;
            headYaw = Mathf.SmoothDamp(headYaw, targetYaw, ref headYawVel, 0.12f);
            headPitch = Mathf.SmoothDamp(headPitch, targetPitch, ref headPitchVel, 0.15f);
            if (head)
            {
                head.rotation = transform.rotation * bodyRotT * Quaternion.Euler(headPitch, headYaw, 0f) * headRot;
            }
            if (arm)
            {
                float w = Mathf.SmoothStep(0f, 1f, askWeight);
                // The arm is hidden below 1% weight, so it is invisible at rest.
                arm.gameObject.SetActive(w > 0.01f);
                // The beckoning wave starts only once askWeight has fully reached 1.
                float beckon = askWeight >= 1f ? Mathf.Sin(t * 9f) * 6f : 0f;
                // Rotation goes from 120° off the rest rotation at weight 0 to the rest rotation
                // at weight 1, while scale grows from 0.3 to 1.3 times rest.
                arm.localRotation = armRestLocal * Quaternion.Euler(Mathf.Lerp(-120f, 0f, w) + beckon, 0f, 0f);
                arm.localScale = armRestScale * Mathf.Lerp(0.3f, 1.3f, w);
            }
        }
    }
}
