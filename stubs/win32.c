/* Stand-in for the Win32 entry points that Puppy calls and Linux lacks: user32's SetWindowPos and
 * PostMessage, winmm's timeBeginPeriod and timeEndPeriod. The build compiles this file into
 * libuser32.so and libwinmm.so beside the exe, where Mono looks for user32.dll and winmm.dll.
 * There are no Win32 windows or multimedia timers here: each call succeeds and changes nothing. */

int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned flags)
{
    return 1;
}

int PostMessage(void *hWnd, int msg, void *wParam, void *lParam)
{
    return 1;
}

unsigned timeBeginPeriod(unsigned period)
{
    return 0; /* TIMERR_NOERROR */
}

unsigned timeEndPeriod(unsigned period)
{
    return 0;
}
