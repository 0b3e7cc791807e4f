// The voice and audio part of the Bakery scene: the HUD's full-screen underwater tint. (The voice
// itself rides on the player prefab, see PlayerScene.Player; water zones come with the pool.)
using Brasatro.Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Brasatro.Host
{
    public static class VoiceScene
    {
        /// <summary>The swamp-green tint over the whole HUD, hidden until a head goes under.</summary>
        public static void Build()
        {
            var tint = new GameObject("Underwater", typeof(RectTransform), typeof(Image));
            UiFactory.Stretch(tint, GameObject.Find("HUD").transform);
            tint.GetComponent<Image>().color = new Color(0.2f, 0.3f, 0.12f, 0.45f);
            tint.AddComponent<UnderwaterOverlay>();
        }
    }
}
