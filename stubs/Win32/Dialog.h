/* Part of the stand-in for Windows' common dialogs and shell (see Comdlg32.c): the terminal
 * conversation that Comdlg32.c and Shell32.c share. */
#include <stddef.h>
#include <stdint.h>

/* Not exported: the libraries export only the Windows entry points. */
#pragma GCC visibility push(hidden)

/* The folder a dialog starts in: the one it is given, else the working directory. */
const char *StartFolder(const char *folder, char *buffer, size_t size);

/* Shows the dialog on standard output and reads the user's answer, one line of standard input.
 * False on an empty line or at the end of input: Cancel. */
int Ask(const char *title, const char *folder, const char *name, char *answer, size_t size);

/* The path a typed answer names: a relative one is taken from the dialog's folder. */
void Resolve(const char *folder, const char *answer, char *path, size_t size);

/* Writes len bytes of UTF-8 as UTF-16 into out, which has room for size units, and ends them
 * with a null. */
void ToUtf16(const unsigned char *text, size_t len, uint16_t *out, size_t size);

#pragma GCC visibility pop
