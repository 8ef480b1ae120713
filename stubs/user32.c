/* Stand-in for the user32.dll functions that src/ calls (MessageWait, ClassIcon). There is no Win32
 * message queue or window class here: the wait waits out its timeout, and the class slots are kept
 * per window and slot in a small table. Built by the build into libuser32.so beside the assemblies,
 * where Mono looks for user32.dll. */
#include <stdint.h>
#include <time.h>

#define WAIT_TIMEOUT 0x102
#define SLOTS 256

static struct { intptr_t window; int index; intptr_t value; } slots[SLOTS];

unsigned int MsgWaitForMultipleObjectsEx(unsigned int count, intptr_t *handles, unsigned int milliseconds,
                                         unsigned int wake_mask, unsigned int flags)
{
    struct timespec rest = { milliseconds / 1000, (long)(milliseconds % 1000) * 1000000L };
    while (nanosleep(&rest, &rest) != 0) { }
    return WAIT_TIMEOUT;
}

/* The slot of a window, taken from the free ones when it has none yet. */
static intptr_t *slot(intptr_t window, int index)
{
    int i, free = -1;
    for (i = 0; i < SLOTS; i++) {
        if (slots[i].window == window && slots[i].index == index) return &slots[i].value;
        if (free < 0 && slots[i].window == 0) free = i;
    }
    if (free < 0) return 0;
    slots[free].window = window;
    slots[free].index = index;
    return &slots[free].value;
}

intptr_t SetClassLongPtrW(intptr_t window, int index, intptr_t value)
{
    intptr_t *held = slot(window, index), was;
    if (!held) return 0;
    was = *held;
    *held = value;
    return was;
}

intptr_t GetClassLongPtrW(intptr_t window, int index)
{
    intptr_t *held = slot(window, index);
    return held ? *held : 0;
}

unsigned int SetClassLongW(intptr_t window, int index, int value)
{
    return (unsigned int)SetClassLongPtrW(window, index, value);
}

unsigned int GetClassLongW(intptr_t window, int index)
{
    return (unsigned int)GetClassLongPtrW(window, index);
}
