/* Part of the stand-in for Windows' common dialogs and shell (see Comdlg32.c): the terminal
 * conversation that Comdlg32.c and Shell32.c share. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>
#include "Dialog.h"

const char *StartFolder(const char *folder, char *buffer, size_t size) {
	if (folder && *folder) return folder;
	return getcwd(buffer, size) ? buffer : "";
}

int Ask(const char *title, const char *folder, const char *name, char *answer, size_t size) {
	printf("%s\n  folder: %s\n", title ? title : "", folder);
	if (name && *name) printf("  name: %s\n", name);
	printf("  answer (empty: Cancel): ");
	fflush(stdout);
	/* Byte by byte, so that what follows the line stays for the next dialog. */
	size_t n = 0;
	char c;
	while (read(0, &c, 1) == 1 && c != '\n')
		if (n + 1 < size) answer[n++] = c;
	if (n && answer[n - 1] == '\r') n--;
	answer[n] = 0;
	return n > 0;
}

void Resolve(const char *folder, const char *answer, char *path, size_t size) {
	if (answer[0] == '/') snprintf(path, size, "%s", answer);
	else snprintf(path, size, "%s/%s", folder, answer);
}

void ToUtf16(const unsigned char *text, size_t len, uint16_t *out, size_t size) {
	size_t n = 0;
	for (size_t i = 0; i < len && n + 3 < size;) {
		uint32_t c = text[i++];
		int more = (c >= 0xC0) + (c >= 0xE0) + (c >= 0xF0);
		if (more) c &= 0xFF >> (more + 2);
		while (more-- && i < len) c = c << 6 | (text[i++] & 0x3F);
		if (c >= 0x10000) {
			out[n++] = 0xD800 | (c - 0x10000) >> 10;
			out[n++] = 0xDC00 | (c & 0x3FF);
		} else out[n++] = c;
	}
	out[n] = 0;
}
