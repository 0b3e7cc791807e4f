// The player's input as the host passes it in: keys and the mouse through the Input System's devices,
// clicks and typing straight to the UI under the named object, and the texts on screen printed.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Brasatro.Host
{
    public static class HostInput
    {
        /// <summary>A key or mouse button down for the given seconds (at least one frame), then up for a frame.</summary>
        public static void Hold(string key, float seconds)
        {
            var b = Keyboard.current.TryGetChildControl(key) as ButtonControl ?? Mouse.current.TryGetChildControl(key) as ButtonControl;
            if (b == null) { Console.WriteLine("? unknown key: " + key); return; }
            b.Set(true);
            Engine.Frame(Program.Step);
            Program.Wait(seconds - Program.Step);
            b.Set(false);
            Engine.Frame(Program.Step);
        }

        /// <summary>The mouse moved by (dx, dy) over one frame.</summary>
        public static void Look(float dx, float dy)
        {
            Mouse.current.delta.Set(new Vector2(dx, dy));
            Engine.Frame(Program.Step);
        }

        /// <summary>The mouse wheel moved by that many notches over one frame (positive up).</summary>
        public static void Scroll(float notches)
        {
            Mouse.current.scroll.Set(new Vector2(0f, notches));
            Engine.Frame(Program.Step);
        }

        /// <summary>Clicks the active button of that name on a canvas that takes clicks (one with a raycaster),
        /// then runs a frame.</summary>
        public static void Click(string name)
        {
            var b = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.InstanceID)
                .FirstOrDefault(x => x.name == name && x.GetComponentInParent<Canvas>()?.GetComponent<GraphicRaycaster>() != null);
            if (b == null || !b.isActiveAndEnabled) { Console.WriteLine("? no button on screen: " + name); return; }
            if (!b.interactable) Console.WriteLine("? " + name + " can't be clicked now");
            var e = new PointerEventData(EventSystem.current);
            foreach (var h in b.GetComponents<IPointerClickHandler>())
                if (h is not Behaviour x || x.isActiveAndEnabled) h.OnPointerClick(e);
            Engine.Frame(Program.Step);
        }

        /// <summary>Types the text into the input field of that name in place of what it held, and ends the edit;
        /// on a slider, the text is the value.</summary>
        public static void Type(string name, string text)
        {
            var go = GameObject.Find(name);
            if (go != null && go.GetComponent<TMP_InputField>() is { } f && f.isActiveAndEnabled && f.interactable)
            {
                f.text = text;
                f.onEndEdit.Invoke(f.text);
            }
            else if (go != null && go.GetComponent<Slider>() is { } s && s.isActiveAndEnabled && s.interactable)
                s.value = Program.Number(text);
            else { Console.WriteLine("? no input field on screen: " + name); return; }
            Engine.Frame(Program.Step);
        }

        /// <summary>Prints each text now shown; a control's text comes after the control's name in brackets.</summary>
        public static void PrintScreen()
        {
            foreach (var t in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.InstanceID))
            {
                if (!t.isActiveAndEnabled || string.IsNullOrEmpty(t.text)) continue;
                var text = t.text.Length > t.maxVisibleCharacters ? t.text.Substring(0, t.maxVisibleCharacters) : t.text;
                var control = t.GetComponentInParent<Selectable>();
                Console.WriteLine(control != null ? "[" + control.name + "] " + text : text);
            }
        }
    }
}
