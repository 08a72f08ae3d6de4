/*
 * Keeps the selected Unity Localization locale, a TMP dropdown and a static string table in step.
 * Awake publishes the three serialized tables as statics, with English as the current table. Start
 * waits for localization to initialize, fills the dropdown with the available locale names and
 * selects the entry for the active locale code. It then listens for user choices, which
 * LocaleSelected turns into a new selected locale and current table.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class Localization : MonoBehaviour
{
    [SerializeField] private StringTable tableEnA;
    [SerializeField] private StringTable tableJaA;
    [SerializeField] private StringTable tableThA;

    /// <summary>
    /// Static copies let other classes read the tables without a reference to this component; they
    /// stay null until Awake runs.
    /// </summary>
    public static StringTable tableEn;
    public static StringTable tableJa;
    public static StringTable tableTh;

    /// <summary>
    /// currentTable and currentTableNum always change together: 0 English, 1 Japanese, 2 Thai.
    /// </summary>
    public static StringTable currentTable;

    public static int currentTableNum;

    //UIの参照
    public TMP_Dropdown dropdownLanguage;
    void Awake()
    {
        tableEn = tableEnA;
        tableJa = tableJaA;
        tableTh = tableThA;

        currentTable = tableEn;

        currentTableNum = 0;
    }
    IEnumerator Start()
    {
        //ドロップダウンを取得
        dropdownLanguage = GetComponent<TMP_Dropdown>();

        // The locale list and the selected locale are read only after this operation completes.
        yield return LocalizationSettings.InitializationOperation;

        //ドロップダウンの内容を作成
        List<TMP_Dropdown.OptionData> newLocales = new List<TMP_Dropdown.OptionData>();
        // Dropdown option i is locale i in AvailableLocales, so a dropdown index can be used
        // directly as a locale index.
        for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
        {
            Locale locale = LocalizationSettings.AvailableLocales.Locales[i];
            newLocales.Add(new TMP_Dropdown.OptionData(locale.name));
        }
        dropdownLanguage.options = newLocales;

        var LocaleString = LocalizationSettings.SelectedLocale?.Identifier.Code; //現在選択されている言語のロケール名を取得
        Debug.Log("言語コード：" + LocaleString);


        // Any code other than en, ja or th, including a null code when no locale is selected,
        // falls back to index 0.
        if (LocaleString == "en") //言語コードから使用言語を取得し、ドロップダウンの内容と使用言語テーブルを決定
        {                
            ChangeDropdownValue(0);
            LocaleSelected(0);
        }else if (LocaleString == "ja"){
            ChangeDropdownValue(1);
            LocaleSelected(1);
        }
        else if (LocaleString == "th")
        {
            ChangeDropdownValue(2);
            LocaleSelected(2);

        }
        else
        {
            ChangeDropdownValue(0);
            LocaleSelected(0);
        }


        // The listener is added after the initial value is set, so setting the value above does
        // not call LocaleSelected a second time.
        dropdownLanguage.onValueChanged.AddListener(LocaleSelected);
    }

    public void LocaleSelected(int index)
    {
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];

        // The cases assume the locales are ordered English, Japanese, Thai in AvailableLocales.
        switch (index){ //ドロップダウンの名前で反応するように
            case 0:
                currentTable = tableEn;
                currentTableNum = index;
                break;
            case 1:
                currentTable = tableJa;
                currentTableNum = index;
                break;
            case 2:
                currentTable = tableTh;
                currentTableNum = index;
                break;
            default:
                currentTable = tableEn;
                currentTableNum = 0;
                break;

        }
        
    }
    public static string GetLocalizedString(StringTable table, string entryName)
    {
        return table.GetEntry(entryName).GetLocalizedString();
    }
    public void ChangeDropdownValue(int index)
    {
        // RefreshShownValue redraws the caption text to match the new value.
        dropdownLanguage.value = index; // ドロップダウンの値を変更
        dropdownLanguage.RefreshShownValue(); // UI を更新
    }
}
