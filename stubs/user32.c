/* Stand-in for Windows' user32.dll: the two cursor calls that LabelEx makes. The project file
   builds it into libuser32.so beside Typer.exe, where Mono finds it. There are no system cursors
   here: LoadCursor hands back the cursor's id as its handle, and SetCursor keeps the handle it is
   given and returns the one it had before. */
#include <stdint.h>

static intptr_t current_cursor;

intptr_t LoadCursor(intptr_t instance, intptr_t cursor_name)
{
    return cursor_name;
}

intptr_t SetCursor(intptr_t cursor)
{
    intptr_t previous = current_cursor;
    current_cursor = cursor;
    return previous;
}
