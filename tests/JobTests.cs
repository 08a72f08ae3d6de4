/*
 * Drives the real scripts end to end through Player and checks their effects in data.json, in the
 * rows under the content panel, on the tray icon and on the desktop wallpaper. The constructor
 * gives each test instance a temporary folder, points XDG_CONFIG_HOME at it and shows the window,
 * and Dispose deletes the folder. A test writes data.json if it needs entries, calls Start to
 * rebuild the scene and send Awake and Start, then acts through the scripts' handlers or through
 * Player.Send. Player's lists and the selected locale are static, and each Load clears them, so
 * every Start replaces what a previous one left. One test runs Player.exe as a separate process
 * with a moved clock.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;
using Forms = System.Windows.Forms;

// Each test starts the program through the start (example/), with data.json in a folder of its own,
// then acts as the user or the player would.
public class JobTests : IDisposable
{
    /// <summary>
    /// The same native function is declared twice under two names: this form fills a StringBuilder
    /// to read a setting, and SetWallpaper passes a string to write one.
    /// </summary>
    [DllImport("user32.dll")] static extern int SystemParametersInfo(int uAction, int uParam, StringBuilder lpvParam, int fuWinIni);
    [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")] static extern int SetWallpaper(int uAction, int uParam, string lpvParam, int fuWinIni);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr hwnd);
    [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hwnd);
    [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own random folder, which
    /// Dispose deletes recursively.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string dataFile;
    ScheduleWall scheduleWall;

    public JobTests()
    {
        // This is set before persistentDataPath is read, because that path is built from the
        // ApplicationData folder on each read. The child process started by
        // WeekdayFiresAgainTheNextWeek also sees this variable, because ProcessStartInfo starts
        // from this process's environment.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        dataFile = Path.Combine(UnityEngine.Application.persistentDataPath, "data.json");
        // Shows the window first, so a test that expects it hidden cannot pass on a state left
        // over from an earlier test.
        WindowsNotifyIcon.ShowWindow(IntPtr.Zero, 5);
    }

    public void Dispose() => Directory.Delete(folder, true);

    void Start()
    {
        // Load destroys the previous scene and its scripts. ScheduleWall is therefore fetched
        // again after each Start, and a second Start in one test reads data.json afresh.
        Player.Load();
        Player.Send("Awake");
        Player.Send("Start");
        scheduleWall = Script<ScheduleWall>();
    }

    static T Script<T>() => Player.scripts.OfType<T>().First();

    /// <summary>
    /// Each argument is the inner text of one JSON array, and "" gives an empty list. For example,
    /// Write(Entry("spring", 305)) writes
    /// {"dateList":[{"Name":"spring","Schedule":305,"Path":"/none.png"}],"weeklyList":[],"dailyList":[]}.
    /// </summary>
    void Write(string date, string weekly = "", string daily = "") =>
        File.WriteAllText(dataFile, $"{{\"dateList\":[{date}],\"weeklyList\":[{weekly}],\"dailyList\":[{daily}]}}");

    /// <summary>
    /// Schedule is a number for date and daily entries and a weekday name for weekly ones.
    /// </summary>
    static string Entry(string name, object schedule, string path = "/none.png") =>
        JsonConvert.SerializeObject(new { Name = name, Schedule = schedule, Path = path });

    DataAll Saved() => JsonConvert.DeserializeObject<DataAll>(File.ReadAllText(dataFile));

    string Image(string name)
    {
        var path = Path.Combine(folder, name);
        // An empty file is enough, since only its path and existence matter. A path that is never
        // written stands for a missing image.
        File.WriteAllText(path, "");
        return path;
    }

    Toggle[] RowToggles() => scheduleWall.contentPanel.Cast<Transform>().Select(row => row.GetComponent<Toggle>()).ToArray();

    /// <summary>
    /// Builds one string per row, its TextName and TextSchedule joined by a space, for example
    /// "spring 03/05".
    /// </summary>
    string[] Rows() => scheduleWall.contentPanel.Cast<Transform>()
        .Select(row => row.Find("TextName").GetComponent<TMPro.TMP_Text>().text + " " + row.Find("TextSchedule").GetComponent<TMPro.TMP_Text>().text)
        .ToArray();

    Forms.NotifyIcon TrayIcon() => (Forms.NotifyIcon)typeof(WindowsNotifyIcon)
        .GetField("notifyIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scheduleWall.windowsNI);

    static string Wallpaper()
    {
        var path = new StringBuilder(4096);
        SystemParametersInfo(0x73, path.Capacity, path, 0);
        return path.ToString();
    }

    /// <summary>
    /// Month times 100 plus day, so 5 March gives 305, the form a date entry's Schedule takes.
    /// ThisMinute works the same way with hour and minute, so 7:05 gives 705.
    /// </summary>
    static int Today => DateTime.Now.Month * 100 + DateTime.Now.Day;
    static int ThisMinute => DateTime.Now.Hour * 100 + DateTime.Now.Minute;

    void Add(string name, Func<ToggleAdd, Toggle> kind, Action chooseSchedule)
    {
        // Opens the add panel first and saves last. Turning the kind toggle on turns the other
        // kinds off through their shared group.
        scheduleWall.OnClickAdd();
        scheduleWall.addName.text = name;
        scheduleWall.addPath.text = "/" + name + ".png";
        kind(scheduleWall.toggleAdd).isOn = true;
        chooseSchedule();
        scheduleWall.OnClickSave();
    }

    [Fact]
    public void FirstStartWritesEmptyDataAndLaterStartsLoadItAndHide()
    {
        Start();
        var data = Saved();
        Assert.Empty(data.dateList);
        Assert.Empty(data.weeklyList);
        Assert.Empty(data.dailyList);
        Assert.Empty(Rows());
        Assert.False(scheduleWall.removeButton.interactable);
        Assert.True(TrayIcon().Visible);
        // 16 is the width of the texture that Player gives ScheduleWall as its icon.
        Assert.Equal(16, TrayIcon().Icon.Width);
        Assert.True(IsWindowVisible(IntPtr.Zero));

        // Now that data.json exists, the second start shows the loaded row and hides the window,
        // unlike the first start.
        Write(Entry("spring", 305));
        Start();
        Assert.Equal(new[] { "spring 03/05" }, Rows());
        Assert.False(IsWindowVisible(IntPtr.Zero));
    }

    [Fact]
    public void AddSavesEachKindAndShowsItsList()
    {
        Start();
        var lists = Script<ToggleController>();
        // Dropdown values are option indices: month 11 and day 30 show 12 and 31, weekday value 2
        // is Tuesday, and hour 7 with minute 5 is saved as 705.
        Add("newyear", add => add.toggle1, () => { scheduleWall.addMonth.value = 11; scheduleWall.addDay.value = 30; });
        Assert.Equal(new[] { "newyear 12/31" }, Rows());
        Add("gym", add => add.toggle2, () => scheduleWall.addDayOfWeek.value = 2);
        Assert.True(lists.toggle2.isOn);
        Assert.Equal(new[] { "gym Tuesday" }, Rows());
        Add("coffee", add => add.toggle3, () => { scheduleWall.addHour.value = 7; scheduleWall.addMin.value = 5; });
        Assert.True(lists.toggle3.isOn);
        Assert.Equal(new[] { "coffee 7:05" }, Rows());
        Assert.False(scheduleWall.addPanel.activeSelf);

        var data = Saved();
        Assert.Equal(1231, data.dateList.Single().Schedule);
        Assert.Equal("Tuesday", data.weeklyList.Single().Schedule);
        Assert.Equal(705, data.dailyList.Single().Schedule);
        Assert.Equal("/coffee.png", data.dailyList.Single().Path);

        scheduleWall.OnClickAdd();
        scheduleWall.OnClickAddCancel();
        Assert.False(scheduleWall.addPanel.activeSelf);
    }

    [Fact]
    public void SaveWithoutNameOrPathAddsNothingAndStaysOpen()
    {
        Start();
        // An empty name and an empty path are tried in turn, and each save must leave the panel
        // open.
        foreach (var (name, path) in new[] { ("", "/a.png"), ("a", "") })
        {
            scheduleWall.OnClickAdd();
            scheduleWall.addName.text = name;
            scheduleWall.addPath.text = path;
            scheduleWall.OnClickSave();
            Assert.True(scheduleWall.addPanel.activeSelf);
        }
        Assert.Empty(Saved().dateList);
    }

    [Fact]
    public void SwitchingTheListShowsOnlyThatKind()
    {
        Write(Entry("spring", 305), Entry("gym", "Tuesday"), Entry("coffee", 705));
        Start();
        var lists = Script<ToggleController>();
        lists.toggle2.isOn = true;
        Assert.Equal(new[] { "gym Tuesday" }, Rows());
        Assert.Equal(new[] { true, false, true }, new[] { lists.toggle1, lists.toggle2, lists.toggle3 }.Select(t => t.interactable));
    }

    [Fact]
    public void KindToggleEnablesOnlyItsArea()
    {
        Start();
        scheduleWall.OnClickAdd();
        var add = scheduleWall.toggleAdd;
        bool[] Areas() => new[] { add.canvasGroup1, add.canvasGroup2, add.canvasGroup3 }.Select(area => area.interactable).ToArray();
        add.toggle2.isOn = true;
        Assert.Equal(new[] { false, true, false }, Areas());
        add.toggle3.isOn = true;
        Assert.Equal(new[] { false, false, true }, Areas());
        add.toggle1.isOn = true;
        Assert.Equal(new[] { true, false, false }, Areas());
    }

    [Fact]
    public void RemoveDeletesTheSelectedRow()
    {
        Write(Entry("spring", 305) + "," + Entry("summer", 701));
        Start();
        var rows = RowToggles();
        rows[0].isOn = true;
        Assert.True(scheduleWall.removeButton.interactable);
        // The rows share a toggle group, so choosing the second row turns the first off, while the
        // remove button stays enabled.
        rows[1].isOn = true;
        Assert.False(rows[0].isOn);
        Assert.True(scheduleWall.removeButton.interactable);

        scheduleWall.OnClickRemove();
        Assert.True(scheduleWall.removePanel.activeSelf);
        Assert.Equal("summer", scheduleWall.removeNameText.text);
        scheduleWall.OnRemoveYes();
        Assert.False(scheduleWall.removePanel.activeSelf);
        Assert.Equal(new[] { "spring 03/05" }, Rows());
        Assert.Equal("spring", Saved().dateList.Single().Name);
    }

    [Fact]
    public void RemoveNoKeepsTheEntry()
    {
        Write(Entry("spring", 305));
        Start();
        RowToggles()[0].isOn = true;
        scheduleWall.OnClickRemove();
        scheduleWall.OnRemoveNo();
        Assert.False(scheduleWall.removePanel.activeSelf);
        Assert.Equal(new[] { "spring 03/05" }, Rows());
        Assert.Single(Saved().dateList);
    }

    [Fact]
    public void SchedulerSetsTheWallpaperDateBeforeWeekdayBeforeTime()
    {
        string date = Entry("date", Today, Image("date.png")), weekday = Entry("weekday", DateTime.Now.DayOfWeek.ToString(), Image("weekday.png"));
        string time = Entry("time", ThisMinute, Image("time.png"));
        // The time entry is present in all three runs, so each case shows which kind wins: a date
        // entry beats a weekday entry, and a weekday entry beats the time entry.
        foreach (var (dates, weekdays, expected) in new[] { (date, weekday, "date.png"), ("", weekday, "weekday.png"), ("", "", "time.png") })
        {
            Write(dates, weekdays, time);
            Start();
            Player.Send("FixedUpdate");
            Assert.Equal(Path.Combine(folder, expected), Wallpaper());
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DateOrWeekdayFiresOnceADayUntilTheEntriesChange(bool dateEntry)
    {
        var image = Image("once.png");
        var entry = dateEntry ? Entry("once", Today, image) : Entry("once", DateTime.Now.DayOfWeek.ToString(), image);
        Write(dateEntry ? entry : "", dateEntry ? "" : entry, Entry("time", ThisMinute, Image("time.png")));
        Start();
        Player.Send("FixedUpdate");
        Assert.Equal(image, Wallpaper());

        // The wallpaper is moved elsewhere after the first fire. The next step leaves it there, so
        // no entry fires twice while the entries are unchanged.
        SetWallpaper(0x14, 0, "/elsewhere.png", 0);
        Player.Send("FixedUpdate");
        Assert.Equal("/elsewhere.png", Wallpaper());

        // Adding an entry, and later removing one, changes the entries, and the next step sets the
        // image again.
        Add("later", add => add.toggle3, () => scheduleWall.addHour.value = 1);
        Player.Send("FixedUpdate");
        Assert.Equal(image, Wallpaper());

        SetWallpaper(0x14, 0, "/elsewhere.png", 0);
        RowToggles().Single(row => row.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "later").isOn = true;
        scheduleWall.OnClickRemove();
        scheduleWall.OnRemoveYes();
        Player.Send("FixedUpdate");
        Assert.Equal(image, Wallpaper());
    }

    // Runs the start with its clock moved by libfaketime (Debian's faketime), read from a file on each call.
    [Fact]
    public void WeekdayFiresAgainTheNextWeek()
    {
        var clock = Path.Combine(folder, "clock");
        // "+0" starts the child with no offset. Writing "+7d" later moves its clock a week ahead
        // while it runs.
        File.WriteAllText(clock, "+0");
        var image = Image("weekday.png");
        Write("", Entry("weekday", DateTime.Now.DayOfWeek.ToString(), image));
        var start = new ProcessStartInfo("mono", "Player.exe") { UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["LD_PRELOAD"] = "/usr/$LIB/faketime/libfaketime.so.1";
        start.EnvironmentVariables["FAKETIME_TIMESTAMP_FILE"] = clock;
        start.EnvironmentVariables["FAKETIME_NO_CACHE"] = "1";
        var wallpapers = new System.Collections.Concurrent.BlockingCollection<string>();
        // The child runs Main, which loops forever, so it is killed in finally even when an
        // assertion fails.
        using (var player = Process.Start(start))
            try
            {
                player.OutputDataReceived += (_, line) => { if (line.Data?.StartsWith("wallpaper: ") == true) wallpapers.Add(line.Data); };
                player.BeginOutputReadLine();
                // Waits up to 30 s for the first wallpaper line, then up to 10 s after the clock
                // moves. The same line a week later shows that the weekday entry fired again.
                Assert.True(wallpapers.TryTake(out var today, 30000));
                Assert.Equal("wallpaper: " + image, today);
                File.WriteAllText(clock, "+7d");
                Assert.True(wallpapers.TryTake(out var nextWeek, 10000));
                Assert.Equal(today, nextWeek);
            }
            finally { player.Kill(); }
    }

    [Fact]
    public void MissingImageLeavesTheWallpaper()
    {
        var before = Wallpaper();
        // This image path is never created.
        Write("", "", Entry("gone", ThisMinute, Path.Combine(folder, "gone.png")));
        Start();
        Player.Send("FixedUpdate");
        Assert.Equal(before, Wallpaper());
    }

    // Answers the Open dialog under Xvfb, as a user at the keyboard would.
    static void Answer(string keys) => Process.Start("bash",
        $"-c \"timeout 30 xdotool search --sync --onlyvisible --name Open; sleep 1; xdotool {keys}\"");

    [Fact]
    public void BrowseFillsThePathAndCancelKeepsIt()
    {
        Start();
        var browse = Script<OpenFileButton>();
        var image = Image("chosen.png");
        // Answer runs in the background and is started before OpenExistFile, which blocks while
        // the dialog is open. xdotool waits up to 30 s for a visible window named Open, then types
        // the path and presses Return.
        Answer($"type {image}; xdotool key Return");
        browse.OpenExistFile();
        Assert.Equal(image, scheduleWall.addPath.text);

        // Escape closes the dialog without a choice, so the path chosen before stays.
        Answer("key Escape");
        browse.OpenExistFile();
        Assert.Equal(image, scheduleWall.addPath.text);
    }

    [Fact]
    public void OnlyALeftTrayClickRestoresTheWindow()
    {
        // data.json exists, so Start hides the window, as the second start in the first test does.
        Write("");
        Start();
        // The click is raised through the icon's non-public handler, since no real mouse is used.
        var click = typeof(Forms.NotifyIcon).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
        // The foreground is set to 42 so that focus changes can be seen: the right click leaves it
        // at 42, and the left click moves it to IntPtr.Zero, the handle these tests use for the
        // window.
        SetForegroundWindow((IntPtr)42);

        click.Invoke(TrayIcon(), new object[] { new Forms.MouseEventArgs(Forms.MouseButtons.Right, 1, 0, 0, 0) });
        Assert.False(IsWindowVisible(IntPtr.Zero));
        Assert.Equal((IntPtr)42, GetForegroundWindow());

        click.Invoke(TrayIcon(), new object[] { new Forms.MouseEventArgs(Forms.MouseButtons.Left, 1, 0, 0, 0) });
        Assert.True(IsWindowVisible(IntPtr.Zero));
        Assert.Equal(IntPtr.Zero, GetForegroundWindow());
    }

    [Fact]
    public void LosingFocusHidesTheWindow()
    {
        Start();
        // Send passes the bool as the handler's argument.
        Player.Send("OnApplicationFocus", true);
        Assert.True(IsWindowVisible(IntPtr.Zero));
        Player.Send("OnApplicationFocus", false);
        Assert.False(IsWindowVisible(IntPtr.Zero));
    }

    [Fact]
    public void LanguageFollowsTheSystemThenTheDropdown()
    {
        var culture = Thread.CurrentThread.CurrentUICulture;
        // Thai is set only around Start and restored in finally. It selects index 2, the third
        // locale and the third dropdown option.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("th-TH");
        try { Start(); }
        finally { Thread.CurrentThread.CurrentUICulture = culture; }
        var dropdown = Script<Localization>().dropdownLanguage;
        Assert.Equal(2, dropdown.value);
        Assert.Equal(2, Localization.currentTableNum);
        Assert.Same(Localization.tableTh, Localization.currentTable);

        // Changing the dropdown value raises its value-changed event, which switches the selected
        // locale and the current table together.
        dropdown.value = 1;
        Assert.Equal("ja", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(1, Localization.currentTableNum);
        Localization.tableJa.AddEntry("Add", "追加");
        Assert.Equal("追加", Localization.GetLocalizedString(Localization.currentTable, "Add"));
    }

    [Fact]
    public void AnotherLocaleFallsBackToEnglish()
    {
        Player.Load();
        // This is set after Load, which clears the selection. French is not among the three
        // locales, so English at index 0 is expected to be chosen.
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("fr") };
        Player.Send("Awake");
        Player.Send("Start");
        Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Same(Localization.tableEn, Localization.currentTable);
        Assert.Equal(0, Script<Localization>().dropdownLanguage.value);
    }
}
