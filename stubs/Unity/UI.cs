// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro): the values and
// events that the scripts in src/ use. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal UnityEventBase Copy() => (UnityEventBase)MemberwiseClone();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        ToggleGroup toggleGroup;
        bool on;

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                value?.toggles.Add(this);
            }
        }

        // In a group, turning one on turns the others off; the last one on stays on unless allowSwitchOff.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value || !value && group != null && !group.allowSwitchOff && group.ActiveToggles().Count() == 1) return;
                on = value;
                if (value && group != null)
                    foreach (var other in group.ActiveToggles()) if (other != this) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn).ToList();
    }

    public class VerticalLayoutGroup : MonoBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, whereas Unity recomputes the layout under the given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int selected;

        public int value
        {
            get => selected;
            set
            {
                // Here the value is neither clamped to the range of options nor shown in the
                // caption, whereas TMP_Dropdown clamps it and refreshes the shown option.
                if (selected == value) return;
                selected = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Empty here, whereas TextMeshPro redraws the caption for the current value.
        /// </summary>
        public void RefreshShownValue() { }

        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
    }
}
