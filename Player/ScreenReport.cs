using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What is on the screen, in words: each active UI module (a UIModuleBehavior, or a top object under a
    /// Canvas outside any module), its active controls by name with their values and texts, and its other texts.
    /// </summary>
    public static class ScreenReport
    {
        public static void Write(TextWriter output)
        {
            if (GUI.Controls.Count > 0) output.WriteLine("GUI: " + string.Join(" ", GUI.Controls).Replace('\n', ' '));
            var modules = Object.FindObjectsOfType<UIModuleBehavior>().Where(m => !Hidden(m.transform)).Select(m => m.transform).ToList();
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.isActiveAndEnabled && c.isRootCanvas))
            {
                foreach (Transform top in canvas.transform)
                {
                    if (top.gameObject.activeInHierarchy && top.GetComponentInParent<UIModuleBehavior>() == null
                        && top.GetComponentInChildren<UIModuleBehavior>() == null)
                    {
                        modules.Add(top);
                    }
                }
            }
            if (modules.Count == 0)
            {
                output.WriteLine("Screen: no UI module is active.");
                return;
            }
            output.WriteLine("Screen:");
            foreach (Transform module in modules)
            {
                output.WriteLine(module.name);
                WriteControls(output, module, module);
            }
        }

        /// <summary>
        /// A module that an Animator shows stays active when its layer turns it off (the animation hides it):
        /// at the off state (0), it and what it holds are not on the screen.
        /// </summary>
        public static bool Hidden(Transform t)
        {
            for (UIModuleBehavior m = t.GetComponentInParent<UIModuleBehavior>(); m != null; m = m.transform.parent?.GetComponentInParent<UIModuleBehavior>())
            {
                if (m.Animator != null && !string.IsNullOrEmpty(m.StateParameter) && m.StateID == 0)
                {
                    return true;
                }
            }
            return false;
        }

        // Each control gets the texts under it; the module's line gets the texts outside any control.
        private static void WriteControls(TextWriter output, Transform module, Transform t)
        {
            List<string> kinds = t.GetComponents<Component>()
                .Where(c => c is Selectable || c is IPointerClickHandler || c is IPointerDownHandler)
                .Where(c => !(c is Behaviour behaviour) || behaviour.enabled)
                .Select(c => c.GetType().Name).Distinct().ToList();
            if (kinds.Count > 0 || t == module)
            {
                string line = t == module ? " " : $"  {string.Join("+", kinds)} {t.name}{ValueOf(t)}";
                List<string> texts = TextsOf(t, t);
                if (t != module || texts.Count > 0)
                {
                    bool greyed = t.GetComponent<Selectable>() is Selectable control && !control.IsInteractable();
                    output.WriteLine(line + string.Concat(texts.Select(s => $" \"{s}\"")) + (greyed ? " (greyed)" : ""));
                }
            }
            foreach (Transform child in t)
            {
                if (child.gameObject.activeInHierarchy && child.GetComponent<UIModuleBehavior>() == null && !HiddenCanvas(child))
                {
                    WriteControls(output, module, child);
                }
            }
        }

        // A canvas turned off (a tooltip's hide) draws nothing under it, though its objects stay active.
        private static bool HiddenCanvas(Transform t) => t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled;

        private static bool UnderHiddenCanvas(Transform t, Transform top)
        {
            for (; t != null && t != top; t = t.parent)
            {
                if (HiddenCanvas(t)) return true;
            }
            return false;
        }

        private static string ValueOf(Transform t)
        {
            if (t.GetComponent<Toggle>() is Toggle toggle) return toggle.isOn ? " (on)" : " (off)";
            if (t.GetComponent<Slider>() is Slider slider) return $" = {slider.value}";
            if (t.GetComponent<InputField>() is InputField input) return $" = \"{input.text}\"";
            if (t.GetComponent<Dropdown>() is Dropdown dropdown && dropdown.value < dropdown.options.Count)
                return $" = \"{dropdown.options[dropdown.value].text}\"";
            return string.Empty;
        }

        // The enabled texts under t whose nearest control (or module) is owner.
        private static List<string> TextsOf(Transform t, Transform owner)
        {
            var texts = new List<string>();
            foreach (Text text in t.GetComponentsInChildren<Text>())
            {
                if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text) && OwnerOf(text.transform, owner) == owner
                    && !UnderHiddenCanvas(text.transform, t))
                {
                    texts.Add(text.text);
                }
            }
            return texts;
        }

        private static Transform OwnerOf(Transform t, Transform owner)
        {
            for (; t != owner && t != null; t = t.parent)
            {
                if (t.GetComponent<UIModuleBehavior>() != null || t.GetComponents<Component>()
                        .Any(c => c is Selectable || c is IPointerClickHandler || c is IPointerDownHandler))
                {
                    return t;
                }
            }
            return owner;
        }
    }
}
