/* Stand-in for Windows' user32.dll: the desktop wallpaper and the shown state of windows, kept in
   memory and printed. Built to libuser32.so beside the binaries that run, where Mono loads it for
   DllImport("user32.dll"). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define SPI_SETDESKWALLPAPER 0x14
#define SPI_GETDESKWALLPAPER 0x73
#define SW_HIDE 0

static char wallpaper[4096];
static intptr_t hidden[256];
static int hidden_count;
static intptr_t foreground;

int SystemParametersInfo(int uAction, int uParam, char *lpvParam, int fuWinIni)
{
    if (uAction == SPI_SETDESKWALLPAPER) {
        snprintf(wallpaper, sizeof wallpaper, "%s", lpvParam);
        printf("wallpaper: %s\n", wallpaper);
    } else if (uAction == SPI_GETDESKWALLPAPER && uParam > 0) {
        snprintf(lpvParam, uParam, "%s", wallpaper);
    } else {
        return 0;
    }
    fflush(stdout);
    return 1;
}

int IsWindowVisible(intptr_t hwnd)
{
    for (int i = 0; i < hidden_count; i++)
        if (hidden[i] == hwnd)
            return 0;
    return 1;
}

int ShowWindow(intptr_t hwnd, int nCmdShow)
{
    int was_visible = IsWindowVisible(hwnd);
    if (nCmdShow == SW_HIDE && was_visible && hidden_count < 256)
        hidden[hidden_count++] = hwnd;
    else if (nCmdShow != SW_HIDE)
        for (int i = 0; i < hidden_count; i++)
            if (hidden[i] == hwnd) {
                hidden[i] = hidden[--hidden_count];
                break;
            }
    printf("ShowWindow %ld %d\n", (long)hwnd, nCmdShow);
    fflush(stdout);
    return was_visible;
}

int SetForegroundWindow(intptr_t hwnd)
{
    foreground = hwnd;
    printf("SetForegroundWindow %ld\n", (long)hwnd);
    fflush(stdout);
    return 1;
}

intptr_t GetForegroundWindow(void)
{
    return foreground;
}
