/*
 * Ties the Unity window to a Windows tray icon. Awake stores the process's main window handle, and
 * RegisterNotifyIcon builds the tray icon from a texture. A left click on the icon restores the
 * window and brings it to the front. Losing focus hides the window, so after that the tray icon is
 * the way back.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using UnityEngine;


public class WindowsNotifyIcon : MonoBehaviour
{
    /// <summary>
    /// These values are the standard Win32 nCmdShow codes passed to ShowWindow.
    /// </summary>
    private const int SW_MINIMIZE = 6;
    private const int SW_RESTORE = 9;
    public  const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    public static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(System.IntPtr hwnd);

    public System.IntPtr mainWindowHandle;  // メインウィンドウのハンドル

    // Windowsタスクトレイアイコン
    private NotifyIcon notifyIcon;

    public void RegisterNotifyIcon(Texture2D iconTexture)
    {
        notifyIcon = new NotifyIcon();  // 生成

        // タスクトレイにアイコン画像を登録するために、Texture2Dからイメージを生成
        MemoryStream ms = new MemoryStream(iconTexture.EncodeToPNG());
        ms.Seek(0, SeekOrigin.Begin);
        Bitmap bmp = new Bitmap(ms);
        // GetHicon creates a separate icon handle, so the bitmap can be disposed once the Icon
        // wraps that handle.
        notifyIcon.Icon = Icon.FromHandle(bmp.GetHicon());
        bmp.Dispose();

        notifyIcon.Visible = true;  // 表示

        // クリックした場合にアプリケーションを復帰できるように、イベントを登録
        notifyIcon.MouseClick += (sender, e) =>
        {
            // Other mouse buttons are ignored. mainWindowHandle is read when the click happens,
            // not when the handler is registered.
            if (e.Button == MouseButtons.Left)
            {
                // 最小化されたウィンドウを元に戻す
                ShowWindow(mainWindowHandle, SW_RESTORE);
                // ウィンドウをアクティブにする
                SetForegroundWindow(mainWindowHandle);
            }
        };
    }

    /// <summary>
    /// アプリケーションがフォーカスを失った時にウィンドウを非表示にします。
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        // Regaining focus does nothing here; restoring the window happens only through the tray
        // click.
        if (!hasFocus)
        {
            // ウィンドウを非表示にする
            ShowWindow(mainWindowHandle, SW_HIDE);
        }
    }

    void Awake()
    {
        // 自ウィンドウのハンドルを取得
        mainWindowHandle = GetMainWindowHandle();
    }

    private System.IntPtr GetMainWindowHandle()
    {
        return Process.GetCurrentProcess().MainWindowHandle;
    }


}
