/* Stand-in for Windows' shell folder browser (Shell32.dll), which this machine lacks: the two
 * calls of FileDialog.SelectFolder, asked on the terminal as the dialogs of Comdlg32.c are (the
 * browse callback is not called, so the folder a relative answer is taken from is the working
 * directory). Built by stubs/Stubs.csproj with the system C compiler as Shell32.dll. */
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include "Dialog.h"

/* FileDialog.SelectFolderInfo up to the fields read here (UTF-8 strings, CharSet.Auto on Linux). */
typedef struct {
	void *hwndOwner, *pidlRoot;
	char *pszDisplayName;
	const char *lpszTitle;
} SelectFolderInfo;

/* The item id list is the chosen folder's path, allocated with malloc (strdup): the caller frees
 * it with Marshal.FreeCoTaskMem, which is free on Linux. */
char *SHBrowseForFolderW(SelectFolderInfo *info) {
	char cwd[PATH_MAX], answer[PATH_MAX], path[PATH_MAX];
	const char *folder = StartFolder(NULL, cwd, sizeof cwd);
	if (!Ask(info->lpszTitle, folder, NULL, answer, sizeof answer)) return NULL;
	Resolve(folder, answer, path, sizeof path);
	return strdup(path);
}

/* Writes the list's path into the caller's buffer of MAX_PATH (260) UTF-16 characters. */
int SHGetPathFromIDListW(const char *list, uint16_t *path) {
	ToUtf16((const unsigned char *)list, strlen(list), path, 260);
	return 1;
}
