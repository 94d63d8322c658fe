/*
 * Stand-in for the Windows API (user32.dll, advapi32.dll, kernel32.dll) on Linux.
 * Built into libuser32.so, libadvapi32.so and libkernel32.so, which Mono loads for those
 * DLL names. It holds only the functions that NativeMethods and SafeTokenHandle import.
 * A token is the effective uid, as Mono's WindowsIdentity(IntPtr) takes it.
 */
#include <errno.h>
#include <stdint.h>
#include <unistd.h>

#define TRUE 1
#define FALSE 0
#define TokenElevationType 18
#define TokenElevationTypeDefault 1
#define MAX_ITEMS 16

static char system_menu;
static struct { void *menu; unsigned int item; unsigned int state; } items[MAX_ITEMS];
static int item_count;

/* user32: the system menu is one handle, the same for every window. */
void *GetSystemMenu(void *window, int revert)
{
    (void)window;
    (void)revert;
    return &system_menu;
}

/* user32: stores the item's new state and returns the one before (0, enabled, at first). */
int EnableMenuItem(void *menu, unsigned int item, unsigned int enable)
{
    int i;
    unsigned int previous;
    if (menu == 0)
    {
        return -1;
    }
    for (i = 0; i < item_count; i++)
    {
        if (items[i].menu == menu && items[i].item == item)
        {
            previous = items[i].state;
            items[i].state = enable;
            return (int)previous;
        }
    }
    if (item_count == MAX_ITEMS)
    {
        return -1;
    }
    items[item_count].menu = menu;
    items[item_count].item = item;
    items[item_count].state = enable;
    item_count++;
    return 0;
}

/* user32: there is no window manager to ask, so the window counts as brought forward. */
int SetForegroundWindow(void *window)
{
    (void)window;
    return TRUE;
}

/* advapi32: the process token is the effective uid. */
int OpenProcessToken(void *process, unsigned int access, void **token)
{
    (void)process;
    (void)access;
    *token = (void *)(intptr_t)geteuid();
    return TRUE;
}

/* advapi32: answers TokenElevationType only; no token here is split by UAC. */
int GetTokenInformation(void *token, int info_class, void *info, unsigned int length, unsigned int *return_length)
{
    (void)token;
    if (info_class != TokenElevationType)
    {
        errno = EINVAL;
        return FALSE;
    }
    *return_length = sizeof(int);
    if (info == 0 || length < sizeof(int))
    {
        errno = ENOSPC;
        return FALSE;
    }
    *(int *)info = TokenElevationTypeDefault;
    return TRUE;
}

/* advapi32: a copy of a uid is the same uid. */
int DuplicateToken(void *token, int level, void **duplicate)
{
    (void)level;
    *duplicate = token;
    return TRUE;
}

/* kernel32: a token holds no resource, so closing it always succeeds. */
int CloseHandle(void *handle)
{
    (void)handle;
    return TRUE;
}
