// The start: the part of Unity's player that the scripts need. It builds the scene that the editor
// would have saved, wires it through the scripts' own Reset methods and the fields that the inspector
// sets, calls Awake and Start, then FixedUpdate at every fixed timestep while it pumps the window
// messages, until the process is ended.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public static class Player
{
    /// <summary>
    /// Every script made through Script, in the order it was added. Send walks this list, so that
    /// order is the order in which each message reaches the scripts. Load empties it, so replaced
    /// scripts get no further messages.
    /// </summary>
    public static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    /// <summary>
    /// Top-level objects of the current scene, kept only so the next Load can destroy them; their
    /// children leave the scene with them.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    static void Main()
    {
        // Every script gets Awake before any script gets Start, as in Unity, because each Send
        // finishes the whole list before the next one begins.
        Load();
        Send("Awake");
        Send("Start");
        while (true)
        {
            Send("FixedUpdate");
            // Handles the window messages queued for this thread, which would otherwise never be
            // processed, since this loop never returns to a message loop.
            System.Windows.Forms.Application.DoEvents();
            // Unity's default fixed timestep is 0.02 s. The time the scripts take is added to this
            // sleep, so steps come at least 20 ms apart rather than exactly 20 ms apart.
            Thread.Sleep(20);
        }
    }

    // Calls the message on every script that has it, as the player does; a coroutine runs to its end.
    public static void Send(string message, params object[] args)
    {
        // A script with no method of that name is skipped. GetMethod looks the method up by name
        // alone, so two overloads with the same name throw AmbiguousMatchException. args must
        // match the parameters, for example Send("OnApplicationFocus", true) for a handler that
        // takes one bool.
        foreach (var script in scripts)
        {
            var method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Yielded values are ignored, so a coroutine that waits for seconds or for a frame
            // runs straight through inside this call.
            if (method?.Invoke(script, args) is IEnumerator coroutine)
                while (coroutine.MoveNext()) { }
        }
    }

    // Loads the scene in place of the last one.
    public static void Load()
    {
        // The old objects are removed first, so name lookups during the coming Reset find only the
        // objects of the new scene.
        foreach (var root in roots) Object.Destroy(root);
        roots.Clear();
        scripts.Clear();

        var camera = Root("Main Camera");
        var scheduleWall = Script<ScheduleWall>(camera);
        scheduleWall.windowsNI = Script<WindowsNotifyIcon>(camera);
        scheduleWall.icon = new Texture2D(16, 16);

        var content = Root("ContentPanel");
        content.AddComponent<VerticalLayoutGroup>();
        // A single ToggleGroup on the content panel is given to both fields.
        scheduleWall.toggleGroupList = scheduleWall.textLineToggleGroup = content.AddComponent<ToggleGroup>();

        var addPanel = Root("AddPanel");
        var toggleAdd = scheduleWall.toggleAdd = Script<ToggleAdd>(addPanel);
        Child<TMP_InputField>(addPanel, "InputFieldName");
        var kinds = addPanel.AddComponent<ToggleGroup>();
        // Date is created on, and Weekly and Daily off. Because the three share one group, turning
        // one on later turns the others off.
        toggleAdd.toggle1 = Toggle(addPanel, "ToggleDate", kinds, true, toggleAdd.OnToggleAddChanged);
        toggleAdd.toggle2 = Toggle(addPanel, "ToggleWeekly", kinds, false, toggleAdd.OnToggleAddChanged);
        toggleAdd.toggle3 = Toggle(addPanel, "ToggleDaily", kinds, false, toggleAdd.OnToggleAddChanged);
        var areaDate = Child<CanvasGroup>(addPanel, "AreaDate").gameObject;
        // Options are stored by index, so a dropdown value is one less than the month or day it
        // shows: value 11 shows "12" and value 30 shows "31".
        Options(Child<TMP_Dropdown>(areaDate, "DropdownMonth"), Enumerable.Range(1, 12).Select(n => n.ToString()));
        Options(Child<TMP_Dropdown>(areaDate, "DropdownDay"), Enumerable.Range(1, 31).Select(n => n.ToString()));
        var areaWeekly = Child<CanvasGroup>(addPanel, "AreaWeekly").gameObject;
        // The enum names start at Sunday, so value 2 is "Tuesday".
        Options(Child<TMP_Dropdown>(areaWeekly, "DropdownDayof"), System.Enum.GetNames(typeof(System.DayOfWeek)));
        var areaDaily = Child<CanvasGroup>(addPanel, "AreaDaily").gameObject;
        // Hour and minute values equal their option index, and D2 pads minutes, so minute value 5
        // shows "05".
        Options(Child<TMP_Dropdown>(areaDaily, "DropdownHour"), Enumerable.Range(0, 24).Select(n => n.ToString()));
        Options(Child<TMP_Dropdown>(areaDaily, "DropdownMin"), Enumerable.Range(0, 60).Select(n => n.ToString("D2")));
        Child<TMP_InputField>(addPanel, "InputFieldPath");
        Script<OpenFileButton>(Child<Button>(addPanel, "ButtonOpenFile").gameObject);

        var removePanel = Root("RemovePanel");
        Child<TextMeshProUGUI>(removePanel, "TextNamethis");
        Root("RemoveButton").AddComponent<Button>();

        var lists = Root("ListToggles");
        var toggleController = scheduleWall.toggleController = Script<ToggleController>(lists);
        var listGroup = lists.AddComponent<ToggleGroup>();
        toggleController.toggle1 = Toggle(lists, "ToggleDate", listGroup, true, toggleController.OnToggleChanged);
        toggleController.toggle2 = Toggle(lists, "ToggleWeekly", listGroup, false, toggleController.OnToggleChanged);
        toggleController.toggle3 = Toggle(lists, "ToggleDaily", listGroup, false, toggleController.OnToggleChanged);

        var language = Root("DropdownLanguage");
        Options(language.AddComponent<TMP_Dropdown>(), new[] { "English", "日本語", "ไทย" });
        var localization = Script<Localization>(language);
        foreach (var table in new[] { "tableEnA", "tableJaA", "tableThA" })
            typeof(Localization).GetField(table, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(localization, new StringTable { name = table });
        var locales = LocalizationSettings.AvailableLocales.Locales;
        locales.Clear();
        locales.Add(new Locale { name = "English", Identifier = new LocaleIdentifier("en") });
        locales.Add(new Locale { name = "日本語", Identifier = new LocaleIdentifier("ja") });
        locales.Add(new Locale { name = "ไทย", Identifier = new LocaleIdentifier("th") });
        // This drops any locale chosen before this Load, so the next read of SelectedLocale
        // chooses again among the three locales just added.
        LocalizationSettings.SelectedLocale = null;

        // PanelListPrefab is an asset, not in the scene: it is kept under an inactive holder.
        var assets = Root("Assets");
        // GameObject.Find skips objects in an inactive hierarchy, so a script looking up a name
        // such as TextName never gets the prefab's object.
        assets.SetActive(false);
        var prefab = scheduleWall.panelListPrefab = Child<Toggle>(assets, "PanelListPrefab").gameObject;
        // When the prefab is copied with Instantiate, this reference is repointed at the copy's
        // own Graphic, because that Graphic lies inside the copied hierarchy.
        prefab.GetComponent<Toggle>().targetGraphic = prefab.AddComponent<Graphic>();
        foreach (var text in new[] { "TextName", "TextSchedule", "TextPath" })
            Child<TextMeshProUGUI>(prefab, text);

        // Reset runs only once the whole scene exists. The two panels are deactivated afterwards,
        // so scripts can still find them by name during Reset.
        Send("Reset");
        addPanel.SetActive(false);
        removePanel.SetActive(false);
    }

    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        roots.Add(root);
        return root;
    }

    /// <summary>
    /// A new GameObject already carries a RectTransform as its first component, so T becomes its
    /// second component.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    /// <summary>
    /// Only components added here join scripts and receive messages from Send. Components added
    /// with AddComponent directly, such as the layout and toggle groups, receive none.
    /// </summary>
    static T Script<T>(GameObject gameObject) where T : MonoBehaviour, new()
    {
        var script = gameObject.AddComponent<T>();
        scripts.Add(script);
        return script;
    }

    static Toggle Toggle(GameObject parent, string name, ToggleGroup group, bool isOn, System.Action onChanged)
    {
        var toggle = Child<Toggle>(parent, name);
        toggle.group = group;
        toggle.isOn = isOn;
        // The listener is attached only after isOn is set, so building the toggle never calls
        // onChanged. The bool that the event passes is dropped.
        toggle.onValueChanged.AddListener(value => onChanged());
        return toggle;
    }

    static void Options(TMP_Dropdown dropdown, IEnumerable<string> texts) =>
        dropdown.options.AddRange(texts.Select(text => new TMP_Dropdown.OptionData(text)));
}
