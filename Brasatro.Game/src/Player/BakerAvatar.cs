using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// The player's model: body animation, mouth and anchor transforms.
    /// </summary>
    public sealed class BakerAvatar : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private Transform headAnchor;
        [SerializeField] private Transform handAnchor;
        [SerializeField] private Transform mouth;
        [SerializeField] private Renderer[] bodyRenderers;

        /// <summary>Offset added to the mouth's rest position at full opening.</summary>
        [SerializeField] private Vector3 mouthDrop;

        /// <summary>Renderers carrying the sculpted mouth blend shape; all written every frame.</summary>
        [SerializeField] private SkinnedMeshRenderer[] mouthShapeRenderers;
        private const float MouthClosedScale = 0.15f;
        private const float MouthOpenScale = 1.6f;

        /// <summary>Name of the mouth blend shape.</summary>
        public const string MouthShapeName = "MouthOpen";
        /// <summary>Blend shape weight is 0–100, not 0–1.</summary>
        public const float MouthShapeMax = 100f;

        private static readonly int SpeedId = Animator.StringToHash("Speed");

        private readonly MouthSmoother _mouth = new MouthSmoother();
        private float _mouthTarget;
        private Vector3 _mouthBaseScale;
        private Vector3 _mouthBasePosition;
        private int[] _mouthShape;

        private void Awake()
        {
            CacheMouth();
        }

        private void CacheMouth()
        {
            // ApplyMouth may run before Awake, so caching happens on first use; a non-null index
            // array marks it as done, and the rest pose is read only once.
            if (_mouthShape != null) return;
            _mouthBaseScale = mouth.localScale;
            _mouthBasePosition = mouth.localPosition;
            // A null renderer array gives an empty index array, so ApplyMouth still runs and only
            // moves the mouth transform.
            _mouthShape = new int[mouthShapeRenderers != null ? mouthShapeRenderers.Length : 0];
            for (var i = 0; i < _mouthShape.Length; i++)
                _mouthShape[i] = mouthShapeRenderers[i].sharedMesh.GetBlendShapeIndex(MouthShapeName);
        }

        /// <summary>The open/close target the mouth eases toward.</summary>
        public float MouthTarget { set => _mouthTarget = value; }

        /// <summary>
        /// The smoother eases toward the last target it was given, one step per frame, and this is
        /// the only place it advances.
        /// </summary>
        private void Update() => ApplyMouth(_mouth.Update(_mouthTarget, Time.deltaTime));

        /// <summary>The open mouth, 0 closed to 1 open. Stays valid while hidden, unlike the renderers.</summary>
        public float MouthOpen { get; private set; }

        /// <summary>Speed handed to the animator.</summary>
        public float MoveSpeed
        {
            // A damping time of 0.1 seconds smooths speed changes in the animator.
            set { if (animator != null) animator.SetFloat(SpeedId, value, 0.1f, Time.deltaTime); }
        }

        /// <summary>Start a punch or a dig.</summary>
        public void Swing(bool punch)
        {
            _swingAt = Time.time;
            _swingPunch = punch;
        }

        public Transform HeadAnchor => headAnchor;
        public Transform HandAnchor => handAnchor;

        /// <summary>
        /// The swing lasts 0.32 seconds; a Swing call during a swing starts it over.
        /// </summary>
        public bool Swinging => Time.time - _swingAt < BrawlRules.SwingSeconds;

        /// <summary>
        /// Starts far in the past so no swing is running at spawn.
        /// </summary>
        private float _swingAt = -10f;
        private bool _swingPunch;
        private Transform _upperArm;
        private Transform _lowerArm;
        private Transform _hand;
        private Transform _chest;

        /// <summary>After the animator has written the pose, turn the chest and aim the right arm for the swing.
        /// LateUpdate so it is the last writer of these bones for the frame.</summary>
        private void LateUpdate()
        {
            // The swing eases in and out instead of standing still for its whole length.
            var s = (Time.time - _swingAt) / BrawlRules.SwingSeconds;
            var weight = Brasatro.Core.SwingCurve.Weight(s);
            // Nothing is written while the swing weight is zero, so the animator's pose stands
            // untouched outside a swing.
            if (weight <= 0f || animator == null || !animator.enabled || !animator.isHuman) return;
            // Bones are looked up once, on the first weighted frame; if an arm bone is missing
            // this returns and retries on later swings.
            if (_upperArm == null)
            {
                _upperArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
                _lowerArm = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
                _hand = animator.GetBoneTransform(HumanBodyBones.RightHand);
                // Falls back to the spine when the rig has no chest bone; with neither, the chest
                // turn is skipped.
                _chest = animator.GetBoneTransform(HumanBodyBones.Chest) ?? animator.GetBoneTransform(HumanBodyBones.Spine);
                if (_upperArm == null || _lowerArm == null || _hand == null) return;
            }
            var body = transform;
            // The whole swing is one motion: the strike is the top of it, and at the bottom the arm is
            // back to rest.
            var bias = _swingPunch ? -28f : Mathf.Lerp(18f, -32f, Mathf.Clamp01(s * 1.6f));
            // Turning the chest re-points the shoulder, so the strike turns with it.
            if (_chest != null) _chest.rotation = Quaternion.AngleAxis(bias * weight, body.up) * _chest.rotation;
            var aim = _swingPunch
                ? body.forward + body.up * 0.12f
                : Vector3.Slerp(body.right * 0.8f + body.forward * 0.6f + body.up * 0.25f,
                    -body.right * 0.5f + body.forward * 0.85f + body.up * 0.2f, Mathf.Clamp01(s * 1.6f));
            // The upper arm is aimed first because turning it moves the elbow and hand, and the
            // forearm must then be measured from their new positions.
            Aim(_upperArm, _lowerArm.position - _upperArm.position, aim, weight);
            Aim(_lowerArm, _hand.position - _lowerArm.position, aim, weight);
        }

        /// <summary>Rotates a bone from where it points to where we want it to point, leaving the
        /// bones above and below alone - that is what keeps the arm attached.</summary>
        private static void Aim(Transform bone, Vector3 current, Vector3 target, float weight) =>
            bone.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(current, target), weight) * bone.rotation;

        public void ApplyMouth(float open)
        {
            CacheMouth();
            MouthOpen = open;
            for (var i = 0; i < _mouthShape.Length; i++)
            {
                // GetBlendShapeIndex gives -1 for a mesh without the shape; such renderers are
                // skipped.
                if (_mouthShape[i] < 0) continue;
                // The weight is on a 0 to 100 scale, so an opening of 0.4 is written as 40.
                mouthShapeRenderers[i].SetBlendShapeWeight(_mouthShape[i], open * MouthShapeMax);
            }
            // The blend shape supplies the opening; scale and drop move the mouth transform with it.
            mouth.localScale = new Vector3(
                _mouthBaseScale.x,
                _mouthBaseScale.y * Mathf.Lerp(MouthClosedScale, MouthOpenScale, open),
                _mouthBaseScale.z);
            // At full opening the mouth sits one whole mouthDrop below its rest position; at 0.5
            // it sits half that distance.
            mouth.localPosition = _mouthBasePosition + mouthDrop * open;
        }

        /// <summary>First-person: the local body must not block the camera, but must still cast a shadow on the dirt.</summary>
        public void SetFirstPersonHidden(bool hidden)
        {
            // ShadowsOnly takes the body out of the camera view but leaves its shadow.
            foreach (var r in bodyRenderers)
                r.shadowCastingMode = hidden ? UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly : UnityEngine.Rendering.ShadowCastingMode.On;

            // The mouth is a separate renderer, so forceRenderingOff hides it in first person,
            // shadow included.
            if (mouth != null && mouth.TryGetComponent<Renderer>(out var mr))
                mr.forceRenderingOff = hidden;
        }
    }
}
