using UnityEngine;
using System.Windows.Forms;
using TMPro;

public class OpenFileButton : MonoBehaviour
{
    public TMP_InputField input_field_path_;

    void Reset()
    {
        this.input_field_path_ = GameObject.Find("InputFieldPath").GetComponent<TMP_InputField>();
    }

    void Start()
    {

    }


    public void OpenExistFile()
    {
        var file_dialog = new OpenFileDialog();

        // Lets a typed name for a file that does not exist yet through.
        file_dialog.CheckFileExists = false;
        file_dialog.ShowDialog();

        // If the dialog is cancelled, FileName is empty and the field is cleared.
        input_field_path_.text = file_dialog.FileName;
    }

}
