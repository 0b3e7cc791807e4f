using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Items;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// A belt. Its shape is a <see cref="Brasatro.Core.ConveyorPath"/> in local
    /// space, and <see cref="Brasatro.Game.Line.ConveyorSystem"/> moves the items
    /// on it. This object holds the lamelas it scrolls, and the speed.
    /// </summary>
    public sealed class Conveyor : NetworkBehaviour
    {
        /// <summary>
        /// Shared by the path and the slat animation, so the curved slats turn at the same angular
        /// rate as the items.
        /// </summary>
        private const float BendRadius = ConveyorPath.CurveRadius;

        /// <summary>Every belt on the level, so that the system need not go hunting.</summary>
        public static readonly List<Conveyor> All = new List<Conveyor>();

        [SerializeField] private ConveyorShape shape;

        [SerializeField] private float length = 2f;

        /// <summary>The lamelele (anim_belt).</summary>
        [Tooltip("Lamelele benzii (anim_belt), mutate in bucla ca sa se vada mersul")]
        [SerializeField] private Transform[] slats;
        [SerializeField] private Transform[] rollers;

        [Tooltip("Pasul lamelelor (m la banda dreapta, grade la curba)")]
        [SerializeField] private float slatPitch = 0.1f;

        /// <summary>
        /// Direction the slats move in, in their own coordinates.
        /// </summary>
        [Tooltip("Directia in care se muta lamelele, in coordonatele lor locale")]
        [SerializeField] private Vector3 slatAxis = Vector3.forward;
        [SerializeField] private Vector3 rollerAxis = Vector3.right;

        private IBeltSpeedSource _source;
        private Vector3[] _slat0;
        private Quaternion[] _slatRot0;
        private Quaternion[] _roller0;
        private float _slatOffset;
        private float _rollerAngle;

        public ConveyorPath Path => new ConveyorPath(shape, length, BendRadius);

        /// <summary>
        /// The metres/second this belt carries right now.
        /// </summary>
        public float Speed => _source != null ? _source.CurrentBeltSpeed : LineController.IsRunning ? ConveyorRules.SpeedFor(LineState.UpgradeMask) : 0f;

        /// <summary>
        /// The end of the belt's path, in world space.
        /// </summary>
        public Vector3 WorldExit => transform.TransformPoint(Path.Exit);

        /// <summary>
        /// The start of the belt's path, in world space.
        /// </summary>
        public Vector3 WorldEntry => transform.TransformPoint(Path.Entry);

        private void Awake()
        {
            _source = GetComponent<IBeltSpeedSource>();

            if (slats != null)
            {
                _slat0 = new Vector3[slats.Length];
                _slatRot0 = new Quaternion[slats.Length];

                for (int i = 0; i < slats.Length; i++)
                {
                    _slat0[i] = slats[i].localPosition;
                    _slatRot0[i] = slats[i].localRotation;
                }
            }

            if (rollers != null)
            {
                _roller0 = new Quaternion[rollers.Length];

                for (int i = 0; i < rollers.Length; i++)
                {
                    _roller0[i] = rollers[i].localRotation;
                }
            }
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            // Clears the list so no stale items stay on a despawned belt.
            Items.Clear();
        }

        public override void OnDestroy()
        {
            All.Remove(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Whether a point in world space is on this belt's surface.
        /// </summary>
        public bool ContainsWorld(Vector3 world)
        {
            return Path.Contains(transform.InverseTransformPoint(world));
        }

        /// <summary>
        /// The belts are stepped on the fixed step, and only on the server.
        /// </summary>
        private void FixedUpdate()
        {
            if (IsSpawned && IsServer)
            {
                // Every belt makes this call, and ConveyorSystem lets only the first call of each
                // fixed time run.
                ConveyorSystem.Step(Time.fixedTime, Time.fixedDeltaTime);
            }
        }

        private void Update()
        {
            if (slats == null || slats.Length == 0)
            {
                return;
            }

            float speed = Speed;
            // On a curve the pitch is in degrees, so speed becomes an angle: 1 m/s over radius
            // 1.0667 is about 53.7°/s.
            float u = shape == ConveyorShape.Straight ? speed : speed / BendRadius * Mathf.Rad2Deg;

            // Wrapped at one pitch so that slats return to their start positions and the loop
            // looks continuous.
            _slatOffset = Mathf.Repeat(_slatOffset + u * Time.deltaTime, slatPitch);
            // Rollers are turned as if their radius were 0.032 m: 0.1 m/s is about 179°/s.
            _rollerAngle = Mathf.Repeat(_rollerAngle + speed / 0.032f * Mathf.Rad2Deg * Time.deltaTime, 360f);

            for (int i = 0; i < slats.Length; i++)
            {
                if (shape == ConveyorShape.Straight)
                {
                    slats[i].localPosition = _slat0[i] + slatAxis * _slatOffset;
                }
                else
                {
                    slats[i].localRotation = _slatRot0[i] * Quaternion.AngleAxis(_slatOffset, slatAxis);
                }
            }

            if (rollers != null)
            {
                for (int i = 0; i < rollers.Length; i++)
                {
                    rollers[i].localRotation = _roller0[i] * Quaternion.AngleAxis(_rollerAngle, rollerAxis);
                }
            }
        }

        /// <summary>
        /// Sets the belt's shape and length.
        /// </summary>
        public void Configure(ConveyorShape s, float len)
        {
            shape = s;
            length = len;
        }

        /// <summary>
        /// The items on this belt, filled by the system each step.
        /// </summary>
        public readonly List<NetworkItem> Items = new List<NetworkItem>();
    }
}
