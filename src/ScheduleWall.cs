/*
 * Switches the Windows desktop wallpaper on a schedule. Three lists hold date entries
 * (month*100+day), weekday entries (an English day name) and daily entries (hour*100+minute), each
 * with an image path. The lists are saved together as JSON in data.json under persistentDataPath.
 * The add and remove panels edit these lists, rebuild the visible rows and save at once.
 * FixedUpdate polls the clock, tests date, then weekday, then time, and passes the matched path to
 * SystemParametersInfo. Start registers the tray icon, creates or loads the data file and hides
 * the window when the file already existed.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine.Localization.Settings;

//保存用のデータクラス
[Serializable]
public class DataAll
{
    /// <summary>
    /// On first run Start sets these to new lists; otherwise JsonUtility fills them from the file.
    /// The code below uses them without null checks.
    /// </summary>
    public List<DateData> dateList;
    public List<WeeklyData> weeklyList;
    public List<DailyData> dailyList;
}

[Serializable]
public class DateData
{
    public string Name;
    /// <summary>
    /// Month*100+day, for example 1225 for December 25.
    /// </summary>
    public int Schedule;
    public string Path;
}

[Serializable]
public class WeeklyData
{
    public string Name;
    /// <summary>
    /// Stored as the dropdown option text and compared as-is with the English weekday name
    /// FixedUpdate computes, so the option texts must match those names exactly.
    /// </summary>
    public string Schedule;
    public string Path;
}

[Serializable]
public class DailyData
{
    public string Name;
    /// <summary>
    /// Hour*100+minute on a 24 hour clock, for example 1805 for 18:05.
    /// </summary>
    public int Schedule;
    public string Path;
}

//メインのクラス
public class ScheduleWall : MonoBehaviour
{
    /// <summary>
    /// Current time parts, refreshed every FixedUpdate in the same encodings as the stored
    /// schedules.
    /// </summary>
    System.DateTime dt;
    int intDate;
    string strDay;
    int intTime;
    /// <summary>
    /// Marker values. A real date is at least 101 and a weekday marker is a name and a date, so 1
    /// and "1" never match today.
    /// </summary>
    int intOldDate = 1;
    string strOldDay = "1";

    /// <summary>
    /// A fixed en-US culture keeps the dddd weekday name in English whatever the system language
    /// is.
    /// </summary>
    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
    DataAll dataAll = new DataAll();

    //カラー設定
    public Color defaultColor = Color.white;


    //三角の自作Togglegroup
    public ToggleGroup toggleGroupList;

    //PanelListPrefab用
    public GameObject panelListPrefab;
    public Transform contentPanel;
    public VerticalLayoutGroup verticalLayoutGroup;

    //-----------------------
    //追加画面用
    public GameObject addPanel;
    public ToggleAdd toggleAdd;

    public TMP_InputField addName;
    public TMP_Dropdown addMonth;
    public TMP_Dropdown addDay;
    public int addScheduleInt;
    public TMP_Dropdown addDayOfWeek;
    public TMP_Dropdown addHour;
    public TMP_Dropdown addMin;
    public TMP_InputField addPath;

    [SerializeField] public string addPath2;

    //-----------------------
    //削除画面用
    public GameObject removePanel;
    public ToggleGroup textLineToggleGroup;
    public Toggle currentLineToggle;
    public TMP_Text removeNameText;
    public string removeName;
    public Button removeButton;

    //----------------------
    //ToggleController用
    public ToggleController toggleController;

    //壁紙変更用のDllImport
    private const int SPI_SETDESKWALLPAPER = 0x0014;
    /// <summary>
    /// Together these flags write the new wallpaper to the user profile and broadcast the setting
    /// change to other windows.
    /// </summary>
    private const int SPIF_UPDATEINIFILE = 0x01;
    private const int SPIF_SENDWININICHANGE = 0x02;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

    //合致時に呼び出す用の変更予定パス
    public string targetPath;

    //アイコンをWindowsに乗っける用の手段一式
    public Texture2D icon;
    public WindowsNotifyIcon windowsNI;
    /// <summary>
    /// Passed to ShowWindow to hide the main window on launches after the first.
    /// </summary>
    private const int SW_HIDE = 0;

    //Save用関数とLoad用関数

    //セーブ用の関数
    public void SaveData()
    {
        // The whole file is rewritten from dataAll on each save.
        string json = JsonUtility.ToJson(dataAll);
        string path = Application.persistentDataPath + "/data.json";

        File.WriteAllText(path, json);
        Debug.Log("セーブしました。");
        Debug.Log(path);
    }

    //ロード用の関数
    public void LoadData()
    {
        string path = Application.persistentDataPath + "/data.json";
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            // Replaces dataAll entirely; when the file is missing, the lists in memory stay as
            // they were.
            dataAll = JsonUtility.FromJson<DataAll>(json);
            Debug.Log("ロードしました。");
        }
        else
        {
            Debug.Log("データファイルが存在しません");
        }
    }
    //オブジェクトを自動設定
    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor, and it wires fields by
        // scene object names.
        this.contentPanel = GameObject.Find("ContentPanel").GetComponent<Transform>();
        this.verticalLayoutGroup = GameObject.Find("ContentPanel").GetComponent<VerticalLayoutGroup>();

        this.addPanel = GameObject.Find("AddPanel");
        this.removePanel = GameObject.Find("RemovePanel");

        this.removeButton = GameObject.Find("RemoveButton").GetComponent<Button>();
        this.removeNameText = GameObject.Find("TextNamethis").GetComponent<TMP_Text>();

        //追加画面の内容
        this.addName = GameObject.Find("InputFieldName").GetComponent<TMP_InputField>();
        this.addMonth = GameObject.Find("DropdownMonth").GetComponent<TMP_Dropdown>();
        this.addDay = GameObject.Find("DropdownDay").GetComponent<TMP_Dropdown>();
        this.addDayOfWeek = GameObject.Find("DropdownDayof").GetComponent<TMP_Dropdown>();
        this.addHour = GameObject.Find("DropdownHour").GetComponent<TMP_Dropdown>();
        this.addMin = GameObject.Find("DropdownMin").GetComponent<TMP_Dropdown>();
        this.addPath = GameObject.Find("InputFieldPath").GetComponent<TMP_InputField>();

    }
    //開始時の設定
    void Start()
    {
        // The tray icon is registered before anything else, including before the window may be
        // hidden below.
        windowsNI.RegisterNotifyIcon(icon);

        Debug.Log("ScheduleWallを起動しました。");
        Debug.Log("こちらにログを出力します。");

        //データの初期化（ロード）
        if (!File.Exists(Application.persistentDataPath + "/data.json"))
        {
            Debug.Log("セーブデータがありません。初回起動です。");
            Debug.Log("次回以降は、起動とともに最小化を行います。");

            //ロード（＝DataAllクラスのアイテムがnullの場合）
            dataAll.dateList = new List<DateData>();
            dataAll.weeklyList = new List<WeeklyData>();
            dataAll.dailyList = new List<DailyData>();
            // Saving the empty lists now means the next launch finds the file, loads it and starts
            // with the window hidden.
            SaveData();
        }
        else
        {
            LoadData();
            Debug.Log("２回目以降のため起動とともに最小化を行いました。");

            WindowsNotifyIcon.ShowWindow(windowsNI.mainWindowHandle, SW_HIDE);

        }
        
        // Only date rows are built here; the other kinds are shown through ShowWeeklyList and
        // ShowDailyList.
        ShowDateList();

        //エラー防止の再設定
        removeButton.interactable = false;
    }

    //追加パネル・Saveボタン
    public void OnClickSave()
    {
        //NameかPathが空欄の時にSaveボタンが押されても処理を行わないように
        if (addName.text == "" || addPath.text=="")
        {
            return;
        }


        // The first toggle that is on chooses the kind. If none is on, nothing is added, but the
        // markers are still reset and the data saved.
        if (toggleAdd.toggle1.isOn )
        {
            //＝月（ドロップダウンの値＋１）＊100＋　日（ドロップダウンの値＋１）
            addScheduleInt = (addMonth.value + 1) * 100 + (addDay.value + 1);
            // Dropdown indexes start at 0, so month index 2 and day index 4 give (2+1)*100+(4+1) =
            // 305, March 5.
            dataAll.dateList.Add(new DateData
            {
                Name = addName.text,
                Schedule = addScheduleInt,
                Path = addPath.text
            });

            // The existing rows are destroyed, then toggleController is switched to the matching
            // kind and told to update, and the add panel is closed.
            DeleteAllChildren();
            toggleController.toggle1.isOn = true;
            toggleController.OnToggleChanged();
            OnClickAddCancel();
        }
        else if (toggleAdd.toggle2.isOn)
        {
            dataAll.weeklyList.Add(new WeeklyData
            {
                Name = addName.text,
                Schedule = addDayOfWeek.options[addDayOfWeek.value].text,
                Path = addPath.text
            });
            DeleteAllChildren();
            toggleController.toggle2.isOn = true;
            toggleController.OnToggleChanged();
            OnClickAddCancel();
        }
        else if (toggleAdd.toggle3.isOn)
        {
            //＝時（ドロップダウンの値）＊100＋　分（ドロップダウンの値）
            addScheduleInt = addHour.value * 100 + addMin.value;
            // Hour and minute indexes are used without +1, so indexes 9 and 30 give 930, which
            // ShowDailyList shows as 9:30.
            dataAll.dailyList.Add(new DailyData
            {
                Name = addName.text,
                Schedule = addScheduleInt,
                Path = addPath.text
            });
            DeleteAllChildren();
            toggleController.toggle3.isOn = true;
            toggleController.OnToggleChanged();
            OnClickAddCancel();
        }

        //設定した直後に予定が実施されないようにデータをクリア
        intOldDate = 1;
        // With both markers back at values no real day can produce, the next FixedUpdate
        // re-evaluates today's schedules against the edited lists.
        strOldDay="1";

        SaveData();
    }

    void FixedUpdate()
    {
        // FixedUpdate runs at the physics rate, so the clock is read many times per second. On
        // March 5 at 14:07 this gives intDate 305 and intTime 1407.
        dt = System.DateTime.Now;
        intDate = dt.Month * 100 + dt.Day;
        strDay = dt.ToString("dddd", culture);
        intTime = dt.Hour * 100 + dt.Minute;

        // The block is skipped once a date entry has fired today (intOldDate equals intDate) or a
        // weekday entry has fired today (strOldDay equals the day name followed by 305, for that
        // date). Joining the date makes next week's same weekday a different marker.
        if (intOldDate != intDate && strOldDay != strDay + intDate)
        {
            // Only one kind can fire per step, in the order date, weekday, time, and within a list
            // the first matching entry wins.
            if (DateJudgement(intDate))
            {
                intOldDate = intDate;
                SetWallPaper(targetPath);
                Debug.Log("Dateの予定が実行されました。");
            }
            else if (DayJudgement(strDay))
            {
                strOldDay = strDay + intDate;
                SetWallPaper(targetPath);
                Debug.Log("Weeklyの予定を実行されました。");
            }
            else if (TimeJudgement(intTime))
            {
                // No marker is set here, so the daily match is found again on each later step
                // within the same minute.
                SetWallPaper(targetPath);
                Debug.Log("Dailyの予定が実行されました。");
            }
            else
            {
                Debug.Log("現在日時にて実行する予定はありません。");
            }
        }
    }

    //FixedUpdate用の判定関数
    bool DateJudgement(int intDate)
    {
        // Linear scan: on a match the entry's path is stored in targetPath before returning true,
        // and duplicates after the first are never reached.
        for (int i = 0; i < dataAll.dateList.Count; i++)
        {
            if (dataAll.dateList[i].Schedule == intDate)
            {
                targetPath = dataAll.dateList[i].Path;
                return true;
            }
        }
        return false;
    }

    bool DayJudgement(string strDay)
    {
        for (int i = 0; i < dataAll.weeklyList.Count; i++)
        {
            if (dataAll.weeklyList[i].Schedule == strDay)
            {
                targetPath = dataAll.weeklyList[i].Path;
                return true;
            }
        }
        return false;
    }

    bool TimeJudgement(int intTime)
    {
        for (int i = 0; i < dataAll.dailyList.Count; i++)
        {
            if (dataAll.dailyList[i].Schedule == intTime)
            {
                targetPath = dataAll.dailyList[i].Path;
                return true;
            }
        }
        return false;
    }

    //データ一覧表示用の関数（初回・プレハブ生成）


    //Dateを最初に表示する用の関数
    public void ShowDateList()
    {
        removeButton.interactable = false;
        foreach (var data in dataAll.dateList)
        {
            // Decodes month*100+day: 305 gives month 3 and day 5, shown as 03/05.
            int month = data.Schedule/100;
            int day = data.Schedule%100;

            string scheduleName = string.Format("{0:D2}/{1:D2}", month, day);

            // プレハブを生成
            GameObject panelListObject = Instantiate(panelListPrefab, contentPanel);
            //名前とコンタクトを設定
            panelListObject.transform.Find("TextName").gameObject.GetComponent<TextMeshProUGUI>().text = data.Name;
            panelListObject.transform.Find("TextSchedule").gameObject.GetComponent<TextMeshProUGUI>().text = scheduleName;
            panelListObject.transform.Find("TextPath").gameObject.GetComponent<TextMeshProUGUI>().text = data.Path;

            // Joining toggleGroupList makes the rows mutually exclusive, and OnRemoveButton
            // enables or disables the remove button as a row is checked or unchecked.
            panelListObject.GetComponent<Toggle>().group = toggleGroupList;

            panelListObject.GetComponent<Toggle>().onValueChanged.AddListener(OnRemoveButton);
        }

        // Forces the content panel's layout to update now rather than later, so the new rows are
        // positioned immediately.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.GetComponent<RectTransform>());
    }

    //Weeklyを最初に表示する用の関数
    public void ShowWeeklyList()
    {
        removeButton.interactable = false;
        foreach (var data in dataAll.weeklyList)
        {
            // プレハブを生成
            GameObject panelListObject = Instantiate(panelListPrefab, contentPanel);
            //名前とコンタクトを設定
            panelListObject.transform.Find("TextName").gameObject.GetComponent<TextMeshProUGUI>().text = data.Name;
            // Weekday entries are already text, so they are shown without conversion.
            panelListObject.transform.Find("TextSchedule").gameObject.GetComponent<TextMeshProUGUI>().text = data.Schedule;
            panelListObject.transform.Find("TextPath").gameObject.GetComponent<TextMeshProUGUI>().text = data.Path;
            panelListObject.GetComponent<Toggle>().group = toggleGroupList;

            panelListObject.GetComponent<Toggle>().onValueChanged.AddListener(OnRemoveButton);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.GetComponent<RectTransform>());
    }

    //Dailyを最初に表示する用の関数
    public void ShowDailyList()
    {
        removeButton.interactable = false;
        foreach (var data in dataAll.dailyList)
        {
            int hour = data.Schedule / 100;
            int min = data.Schedule % 100;

            // Hours are not padded but minutes are: 930 is shown as 9:30 and 1805 as 18:05.
            string scheduleName = string.Format("{0}:{1:D2}", hour, min);

            // プレハブを生成
            GameObject panelListObject = Instantiate(panelListPrefab, contentPanel);
            //名前とコンタクトを設定
            panelListObject.transform.Find("TextName").gameObject.GetComponent<TextMeshProUGUI>().text = data.Name;
            panelListObject.transform.Find("TextSchedule").gameObject.GetComponent<TextMeshProUGUI>().text = scheduleName;
            panelListObject.transform.Find("TextPath").gameObject.GetComponent<TextMeshProUGUI>().text = data.Path;

            panelListObject.GetComponent<Toggle>().group = toggleGroupList;

            panelListObject.GetComponent<Toggle>().onValueChanged.AddListener(OnRemoveButton);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.GetComponent<RectTransform>());
    }


    //データ一覧中身消去用の関数（予定が追加・削除された場合中身を再表示するために）
    public void DeleteAllChildren()
    {
        // Destroy takes effect at the end of the frame, so the old rows are still children while
        // the caller builds the new ones in the same frame.
        foreach (Transform childTransform in contentPanel)
        {
            Destroy(childTransform.gameObject);
        }
    }


    //追加パネル・追加ボタンクリック用(予定追加のパネルを表示）
    public void OnClickAdd()
    {
        //SaveでNameとPathが空欄ならスルーさせている
        addPanel.SetActive(true);
    }
    public void OnClickAddCancel()
    {
        //決まった値指定のため、Saveボタンで戻したときのように情報設定を行わない
        addPanel.SetActive(false);
    }

    //削除パネル・削除ボタンクリック時の処理

    public void OnClickRemove()
    {
        // 現在アクティブなラインのトグルを取得
        currentLineToggle = textLineToggleGroup.ActiveToggles().FirstOrDefault();

        //ComponentInChildren<TMP_Text>().textで含まれるコンポーネントから名前を判別
        removeName = currentLineToggle.GetComponentInChildren<TextMeshProUGUI>().text;

        // The panel shows the text of the first TextMeshProUGUI found in the selected row.
        removePanel.SetActive(true);
        removeNameText.text = removeName;
    }

    //Removeの中身で実質OnClickRemoveCancel用の関数
    public void OnRemoveButton(bool isOn)
    {
        // isOn引数でチェックマーク付けたかどうかわかるから条件分岐可能！
        if (isOn)
        {
            //チェックマークを付けて削除ボタンを使用可能に
            removeButton.interactable = true;
            // 現在アクティブなラインのトグルを再取得　すなわち、チェックを付けたトグルを取得
            currentLineToggle = textLineToggleGroup.ActiveToggles().FirstOrDefault();
        }

        else
        {
            //チェックマークを消して削除ボタンを使用不可能に
            removeButton.interactable = false;

            //チェックを外した＝トグルグループからトグルがなくなる→NullReferenceが発生
            //ので、Textの掴み先を消去前に取得しておく

            //デフォルトのカラー
            currentLineToggle.targetGraphic.color = Color.white;
        }
    }


    //実際の削除
    public void OnRemoveYes()
    {
        // The list is chosen by which tab toggle is on, and the selected row's sibling index is
        // used as the list index. This relies on the Show methods instantiating rows in list
        // order. ElementAtOrDefault returns null for an index past the end, and then nothing is
        // removed.
        if (toggleController.toggle1.isOn)
        {
            //Date用
            //選択した行の位置で対象を取得
            DateData removeDate = dataAll.dateList.ElementAtOrDefault(currentLineToggle.transform.GetSiblingIndex());

            //削除と一覧再表示
            if (removeDate != null)
            {
                // The list and rows are rebuilt only when an entry was actually found.
                dataAll.dateList.Remove(removeDate);
                DeleteAllChildren();
                ShowDateList();
            }
        }
        else if (toggleController.toggle2.isOn)
        {
            //Weekly用
            //選択した行の位置で対象を取得
            WeeklyData removeWeek = dataAll.weeklyList.ElementAtOrDefault(currentLineToggle.transform.GetSiblingIndex());

            //削除と一覧再表示
            if (removeWeek != null)
            {
                dataAll.weeklyList.Remove(removeWeek);
                DeleteAllChildren();
                ShowWeeklyList();
            }
        }
        else if (toggleController.toggle3.isOn)
        {
            //Daily用
            //選択した行の位置で対象を取得
            DailyData removeDaily = dataAll.dailyList.ElementAtOrDefault(currentLineToggle.transform.GetSiblingIndex());

            //削除と一覧再表示
            if (removeDaily != null)
            {
                dataAll.dailyList.Remove(removeDaily);
                DeleteAllChildren();
                ShowDailyList();
            }
        }
        // The panel is closed, the markers reset and the data saved whether or not an entry was
        // removed.
        removePanel.SetActive(false);//パネル非表示

        //設定した直後に予定が実施されないようにデータをクリア
        intOldDate = 1;
        strOldDay = "1";

        SaveData();

    }

    /// <summary>
    /// Closes the confirmation without touching the data or the selection.
    /// </summary>
    public void OnRemoveNo()
    {
        removePanel.SetActive(false);//パネル非表示
    }

    //壁紙の変更
    //指定したパスの画像を背景で適用
    public void SetWallPaper(string path)
    {
        // A missing file, including an empty targetPath, is logged and skipped, so no call reaches
        // the system API. Otherwise SystemParametersInfo sets the image at this path as the
        // wallpaper.
        if (!File.Exists(path))
        {
            Debug.LogError("File not found: " + path);
            return;
        }

        //パスを指定して壁紙変更
        //第一引数：操作内容（壁紙変更）
        //第二引数：パラメータ（壁紙変更の場合は0）,第三引数:壁紙のパス
        //第四引数：設定の保存と変更の通知
        SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, path, (SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE));
    }
}
