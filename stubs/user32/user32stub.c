/*
 * Stand-in for five Windows user32.dll functions that Mono does not provide
 * (GetWindowThreadProcessId, GetForegroundWindow, AttachThreadInput,
 * SetForegroundWindow, BringWindowToTop), so that MainPreseForm.SetWindowForceActive
 * runs under Mono. Built by src/OpenSTAGEAppPrese.csproj into libuser32stub.so next to
 * the exe and mapped by the <dllmap> in src/App.config. It only remembers the window
 * made foreground; it does not move real windows (Windows Forms on Mono does that).
 */
#include <stdint.h>
#include <unistd.h>

static void *foreground = 0;

/* Every window belongs to the one UI thread (id 1) of this process. */
int GetWindowThreadProcessId(void *hwnd, int *processId)
{
    if (processId) *processId = (int)getpid();
    return 1;
}

void *GetForegroundWindow(void)
{
    return foreground;
}

int AttachThreadInput(int idAttach, int idAttachTo, int attach)
{
    return 1;
}

int SetForegroundWindow(void *hwnd)
{
    foreground = hwnd;
    return 1;
}

int BringWindowToTop(void *hwnd)
{
    return 1;
}
