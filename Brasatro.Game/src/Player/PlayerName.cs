using Brasatro.Core;
using Brasatro.Game.UI;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// The baker's name: the owner sends the one from its settings, the server keeps it cleaned
    /// (or the fallback when none came), and every other peer shows it over the baker's head.
    /// </summary>
    public sealed class PlayerName : NetworkBehaviour
    {
        private const float TagHeight = 2.15f;

        public readonly NetworkVariable<FixedString64Bytes> Name = new();

        /// <summary>Wins over the name in the settings (test runs set it).</summary>
        public static string Override { get; set; }

        /// <summary>The tag over this baker; null on one's own, which is not shown.</summary>
        public TMP_Text Tag { get; private set; }

        public override void OnNetworkSpawn()
        {
            Name.OnValueChanged += OnNameChanged;
            if (IsServer) Name.Value = PlayerNames.Fallback(OwnerClientId);
            if (IsOwner) SubmitRpc(Override ?? SettingsStore.Current.PlayerName);
            else
            {
                // A small world-space canvas over the head carries the tag.
                var canvas = new GameObject("Nume", typeof(RectTransform), typeof(Canvas));
                canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                canvas.transform.SetParent(transform, false);
                canvas.transform.localPosition = Vector3.up * TagHeight;
                canvas.transform.localScale = Vector3.one * 0.01f;
                var label = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                label.transform.SetParent(canvas.transform, false);
                Tag = label.GetComponent<TextMeshProUGUI>();
                Tag.alignment = TextAlignmentOptions.Center;
                Tag.text = Name.Value.ToString();
            }
        }

        public override void OnNetworkDespawn() => Name.OnValueChanged -= OnNameChanged;

        private void OnNameChanged(FixedString64Bytes _, FixedString64Bytes now)
        {
            if (Tag != null) Tag.text = now.ToString();
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void SubmitRpc(string raw)
        {
            var name = PlayerNames.Clean(raw);
            Name.Value = PlayerNames.IsValid(name) ? name : PlayerNames.Fallback(OwnerClientId);
        }

        // The tag turns to face whoever is looking.
        private void LateUpdate()
        {
            var cam = Camera.main;
            if (Tag != null && cam != null)
                Tag.transform.parent.rotation = Quaternion.LookRotation(Tag.transform.position - cam.transform.position);
        }
    }
}
