/*
 * Sustituto de user32.dll de Windows para Prirarix bajo Mono (libuser32.so y libUser32.so).
 * GetLastInputInfo toma el tiempo de inactividad del servidor X (XScreenSaverQueryInfo) y lo
 * cuenta contra CLOCK_MONOTONIC, el reloj de Environment.TickCount en Mono.
 * ReleaseCapture y SendMessage no hacen nada: aqui no hay gestor de ventanas que mueva la barra.
 * gcc -shared -fPIC -o libuser32.so user32.c -lXss -lX11
 */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    static Display *display = NULL;
    struct timespec now;
    XScreenSaverInfo *info;

    if (display == NULL) display = XOpenDisplay(NULL);
    if (display == NULL || (info = XScreenSaverAllocInfo()) == NULL) return 0;
    if (!XScreenSaverQueryInfo(display, DefaultRootWindow(display), info)) { XFree(info); return 0; }

    clock_gettime(CLOCK_MONOTONIC, &now);
    plii->dwTime = (uint32_t)((uint64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000 - info->idle);
    XFree(info);
    return 1;
}

int ReleaseCapture(void)
{
    return 1;
}

int SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
    return 0;
}
