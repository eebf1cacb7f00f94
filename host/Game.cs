// The host's hold on the running game: boot, frames, and the typed commands' effects.
using System.Linq;
using System.Text;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Game
    {
        /// <summary>Builds the boot scene, as the player loads the first scene of the build.</summary>
        public static void Boot() => Engine.Build(BootScene.Build);

        public static void Run(float seconds) => Engine.Advance(seconds);

        static CUIManager UI => App.Common.Resolve<CUIManager>();

        /// <summary>The shown menu's object, or the open popup's.</summary>
        static Transform Shown()
        {
            var root = Object.FindObjectOfType<UIRoot>();
            if (root == null) return null;
            if (root.Popup.State == VisbilityStates.Shown) return root.Popup.transform;
            var comics = Object.FindObjectOfType<Comics>();
            if (comics != null) return comics.transform;
            return root.AvialiableMenus.FirstOrDefault(m => m.MenuType == UI.CurrentMenuType.Value && m.State == VisbilityStates.Shown)?.transform;
        }

        /// <summary>Clicks the <paramref name="n"/>th active, interactable button or toggle of that name, the shown menu's in
        /// the order <see cref="Screen"/> lists them, then the others.</summary>
        public static bool Tap(string name, int n = 1)
        {
            var listed = Shown()?.GetComponentsInChildren<Selectable>().ToList();
            return Object.FindObjectsOfType<Selectable>().Where(s => s.name == name && s.IsInteractable())
                .OrderBy(s => listed != null && listed.Contains(s) ? listed.IndexOf(s) : int.MaxValue)
                .Skip(n - 1).Any(s => s.Press());
        }

        public static bool Type(string name, string text) =>
            Object.FindObjectsOfType<InputField>().Where(f => f.name == name).Any(f => f.Type(text));

        public static void Joystick(float x, float y)
        {
            foreach (var j in Object.FindObjectsOfType<global::Joystick>()) j.Set(x, y);
        }

        /// <summary>The shown menu and popup, with their visible texts and input fields and the names of their buttons
        /// (toggles with their state).</summary>
        public static string Screen()
        {
            var s = new StringBuilder();
            s.AppendLine("menu: " + UI?.CurrentMenuType.Value);
            var shown = Shown();
            if (shown == null) return s.ToString();
            s.AppendLine("shown: " + shown.name);
            foreach (var text in shown.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
                s.AppendLine($"  {text.name}: {text.text}");
            foreach (var field in shown.GetComponentsInChildren<InputField>().Where(f => f.isActiveAndEnabled))
                s.AppendLine($"  {field.name}: {field.text}");
            var buttons = shown.GetComponentsInChildren<Selectable>().Where(b => b.isActiveAndEnabled && b.IsInteractable())
                .Select(b => b is Toggle t ? b.name + (t.isOn ? " (on)" : " (off)") : b.name);
            s.AppendLine("  buttons: " + string.Join(", ", buttons));
            return s.ToString();
        }
    }
}
