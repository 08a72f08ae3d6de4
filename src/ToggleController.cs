/*
 * Reacts to three toggles by clearing the ScheduleWall and then showing the date, weekly or daily
 * list. It also makes the toggle that is on non-interactable while the other two stay
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleController : MonoBehaviour
{
    public Toggle toggle1;
    public Toggle toggle2;
    public Toggle toggle3;
    public ScheduleWall scheduleWall;

    void Reset()
    {
        // Reset finds the ScheduleWall on the object named "Main Camera", so that object must
        // exist and carry the component.
        scheduleWall = GameObject.Find("Main Camera").GetComponent<ScheduleWall>();      
    }
    void Start()
    {
        
    }

    public void OnToggleChanged()
    {
        // Clearing runs first on every change, before any list is shown.
        scheduleWall.DeleteAllChildren();
        if (toggle1.isOn)
        {
            scheduleWall.ShowDateList();
            toggle1.interactable = false;
            toggle2.interactable = true;
            toggle3.interactable = true;
        }
        else if (toggle2.isOn)
        {
            scheduleWall.ShowWeeklyList();
            toggle1.interactable = true;
            toggle2.interactable = false;
            toggle3.interactable = true;
        }
        else
        {
            // Reached whenever neither toggle1 nor toggle2 is on, so the daily list is the
            // fallback.
            scheduleWall.ShowDailyList();
            toggle1.interactable = true;
            toggle2.interactable = true;
            toggle3.interactable = false;
        }
    }


}
