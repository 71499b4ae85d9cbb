/* Stand-in for the Windows user32 system-menu calls of FrmPartition (GetSystemMenu, RemoveMenu, ...).
   X11 has no system menu: every call succeeds and the menu is an empty fake one. */
#include <stdint.h>

#define FAKE_MENU 1

int GetSystemMenu(void *window, int revert)
{
    return FAKE_MENU;
}

int GetMenuItemCount(void *menu)
{
    return 0;
}

int RemoveMenu(int menu, int position, int flags)
{
    return 1;
}

int EnableMenuItem(void *menu, int32_t item, int32_t enable)
{
    return 0;
}

int DrawMenuBar(void *window)
{
    return 1;
}
