/*
 * Stand-in for Windows' user32.dll, for running the program's tests on Linux and macOS.
 * It holds only the functions the program imports, doing their work on its own state:
 * a key-state table, the foreground window and the list of key events it was sent.
 * The test project builds it with gcc into its output folder as "user32.dll", the file
 * name .NET loads for [DllImport("user32.dll")] there. The stub_* exports are the tests'
 * own window into that state; Windows' user32 has no such functions.
 */
#include <stdint.h>
#include <string.h>

typedef uint16_t WORD;
typedef uint32_t DWORD;
typedef int32_t BOOL;
typedef uintptr_t ULONG_PTR;
typedef void *HWND;

typedef struct { int32_t dx, dy; DWORD mouseData, dwFlags, time; ULONG_PTR dwExtraInfo; } MOUSEINPUT;
typedef struct { WORD wVk, wScan; DWORD dwFlags, time; ULONG_PTR dwExtraInfo; } KEYBDINPUT;
typedef struct { DWORD type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002
#define MAX_EVENTS 65536

static unsigned char key_down[256];
static HWND foreground;
static WORD event_vk[MAX_EVENTS];
static DWORD event_flags[MAX_EVENTS];
static int event_count;

/* Like Windows, refuses a wrong structure size; keyboard events change the key states. */
DWORD SendInput(DWORD count, INPUT *inputs, int size)
{
    DWORD i;
    if (size != (int)sizeof(INPUT)) return 0;
    for (i = 0; i < count; i++) {
        KEYBDINPUT *k = &inputs[i].u.ki;
        if (inputs[i].type != INPUT_KEYBOARD) continue;
        key_down[k->wVk & 0xFF] = (k->dwFlags & KEYEVENTF_KEYUP) == 0;
        if (event_count < MAX_EVENTS) {
            event_vk[event_count] = k->wVk;
            event_flags[event_count] = k->dwFlags;
            event_count++;
        }
    }
    return count;
}

/* The high bit is set while the key is down. */
int16_t GetAsyncKeyState(int vk)
{
    return (vk >= 0 && vk < 256 && key_down[vk]) ? (int16_t)0x8000 : 0;
}

/* A null handle fails, as it does on Windows. */
BOOL SetForegroundWindow(HWND window)
{
    if (window == 0) return 0;
    foreground = window;
    return 1;
}

HWND GetForegroundWindow(void) { return foreground; }

/* Windows here are never minimised, so restoring one only reports that it was not hidden. */
BOOL IsIconic(HWND window) { (void)window; return 0; }
BOOL ShowWindow(HWND window, int command) { (void)command; return window != 0; }

/* Copies up to max recorded key events (virtual key and flags) and returns how many there are. */
int stub_key_events(WORD *vks, DWORD *flags, int max)
{
    int i;
    for (i = 0; i < event_count && i < max; i++) { vks[i] = event_vk[i]; flags[i] = event_flags[i]; }
    return event_count;
}

/* Forgets the events, releases every key and clears the foreground window. */
void stub_reset(void)
{
    memset(key_down, 0, sizeof key_down);
    foreground = 0;
    event_count = 0;
}
