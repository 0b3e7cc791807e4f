using Brasatro.Game.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The crosshair at the screen's centre and the local baker's key hint below it, on the HUD
    /// canvas, sized by the Interface settings (the whole HUD by Interface size). The settings are
    /// read every frame, so a change on the settings screen shows at once.
    /// </summary>
    [RequireComponent(typeof(CanvasScaler))]
    public sealed class CrosshairHint : MonoBehaviour
    {
        [SerializeField] Image crosshair;
        [SerializeField] TMP_Text label;

        CanvasScaler _scaler;
        Vector2 _reference, _crosshairSize;
        float _fontSize;

        void Start()
        {
            _scaler = GetComponent<CanvasScaler>();
            _reference = _scaler.referenceResolution;
            _crosshairSize = crosshair.rectTransform.sizeDelta;
            _fontSize = label.fontSize;
        }

        void Update()
        {
            var settings = SettingsStore.Current;
            // A smaller reference resolution draws the whole HUD larger.
            _scaler.referenceResolution = _reference / settings.UiScale;
            crosshair.enabled = settings.Crosshair;
            crosshair.rectTransform.sizeDelta = _crosshairSize * settings.CrosshairSize;

            var nm = NetworkManager.Singleton;
            var me = nm != null && nm.LocalClient != null ? nm.LocalClient.PlayerObject : null;
            string hint = settings.KeyHints && me != null ? me.GetComponent<PlayerHands>().Hint : null;
            label.enabled = !string.IsNullOrEmpty(hint);
            label.text = hint ?? "";
            label.fontSize = _fontSize * settings.HintTextSize;
        }
    }
}
