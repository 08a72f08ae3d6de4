/*
 * Makes exactly one of three CanvasGroups interactable, chosen by the toggle state. toggle2 is
 * checked before toggle3, so toggle2 wins if both are on. The first group is the fallback when
 * neither is on. Start applies this once so the groups match the toggles at load, and the public
 * method can be called again after any toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAdd : MonoBehaviour
{
    public Toggle toggle1;
    public Toggle toggle2;
    public Toggle toggle3;
    public CanvasGroup canvasGroup1;
    public CanvasGroup canvasGroup2;
    public CanvasGroup canvasGroup3;

    void Reset()
    {
        // In the editor, Reset fills the groups by looking up scene objects by exact name, so
        // renaming those objects breaks this lookup.
        canvasGroup1 = GameObject.Find("AreaDate").GetComponent<CanvasGroup>();
        canvasGroup2 = GameObject.Find("AreaWeekly").GetComponent<CanvasGroup>();
        canvasGroup3 = GameObject.Find("AreaDaily").GetComponent<CanvasGroup>();
    }
    void Start()
    {
        OnToggleAddChanged();
    }

    public void OnToggleAddChanged()
    {
        // toggle1 is never read; the date area is enabled only when toggle2 and toggle3 are both
        // off.
        if (toggle2.isOn)
        {
            canvasGroup1.interactable = false;
            canvasGroup2.interactable = true;
            canvasGroup3.interactable = false;
        }
        else if (toggle3.isOn)
        {
            canvasGroup1.interactable = false;
            canvasGroup2.interactable = false;
            canvasGroup3.interactable = true;
        }
        else
        {
            canvasGroup1.interactable = true;
            canvasGroup2.interactable = false;
            canvasGroup3.interactable = false;
        }
    }
}
