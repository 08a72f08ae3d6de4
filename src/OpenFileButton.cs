/*
 * Lets the user browse for a file with a Windows Forms dialog and writes the chosen path into a
 * TMP input field, which Reset finds by the scene name InputFieldPath.
 */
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

        // With this off, the dialog also accepts a typed name of a file that does not exist.
        file_dialog.CheckFileExists = false;

        // A cancelled dialog leaves the field as it was.
        if (file_dialog.ShowDialog() == DialogResult.OK)
        {
            input_field_path_.text = file_dialog.FileName;
        }
        file_dialog.Dispose();
    }

}
