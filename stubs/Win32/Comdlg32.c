/* Stand-in for Windows' common dialogs (Comdlg32.dll), which this machine lacks: the open and save
 * dialogs that WorldCreator3.Util.Platform.FileDialog calls (FileDialog.cs, FileDialog.Multiple.cs),
 * asked on the terminal. A dialog prints its title, its folder and the proposed name, and the
 * user's answer is one line of standard input: a path, relative ones taken from the folder; for a
 * multi-select several, separated by ';'. An empty line or the end of input is Cancel. Filters
 * are not read. Built by stubs/Stubs.csproj with the system C compiler, once as Comdlg32.dll and
 * with Shell32.c as Shell32.dll, the names the P/Invokes load. */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "Dialog.h"

/* FileDialog.OpenFileName and OpenFileNameAnsi up to the fields read here (strings are UTF-8, as
 * CharSet.Auto marshals them on Linux). File is the caller's buffer of MaxFile characters: UTF-8,
 * except for a multi-select, whose caller (OpenFiles) hands a pointer to its own UTF-16 chars. */
typedef struct {
	int StructSize;
	void *Owner, *Instance;
	const char *Filter, *CustomFilter;
	int MaxCustomFilter, FilterIndex;
	void *File;
	int MaxFile;
	char *FileTitle;
	int MaxFileTitle;
	const char *InitialDir, *Title;
	unsigned Flags;
	short FileOffset, FileExtension;
	const char *DefaultExtension;
} OpenFileName;

enum { AllowMultiSelect = 0x200, FileMustExist = 0x1000 };

int GetOpenFileName(OpenFileName *ofn) {
	char cwd[PATH_MAX], answer[8192], path[PATH_MAX], result[PATH_MAX + sizeof answer];
	const char *folder = StartFolder(ofn->InitialDir, cwd, sizeof cwd);
	int multi = ofn->Flags & AllowMultiSelect;
	for (;;) {
		if (!Ask(ofn->Title, folder, NULL, answer, sizeof answer)) return 0;
		/* One file comes back as its path; several as the folder, then the names, each ended by
		 * a null. */
		size_t count = 0, len, end = strlen(answer);
		int missing = 0;
		if (multi)
			for (char *c = answer; *c; c++)
				if (*c == ';') *c = 0;
		for (size_t i = 0; i < end; i += strlen(answer + i) + 1, count++) {
			Resolve(folder, answer + i, path, sizeof path);
			struct stat st;
			if ((ofn->Flags & FileMustExist) && stat(path, &st) != 0) {
				printf("  not found: %s\n", path);
				missing = 1;
			}
		}
		if (missing) continue;
		if (count == 1) {
			Resolve(folder, answer, result, sizeof result);
			len = strlen(result) + 1;
		} else {
			snprintf(result, PATH_MAX, "%s", folder);
			len = strlen(result) + 1;
			memcpy(result + len, answer, end + 1);
			len += end + 1;
		}
		if (multi) ToUtf16((unsigned char *)result, len, ofn->File, ofn->MaxFile);
		else snprintf(ofn->File, ofn->MaxFile, "%s", result);
		return 1;
	}
}

int GetSaveFileName(OpenFileName *ofn) {
	char cwd[PATH_MAX], answer[PATH_MAX], path[PATH_MAX];
	const char *folder = StartFolder(ofn->InitialDir, cwd, sizeof cwd);
	if (!Ask(ofn->Title, folder, ofn->File, answer, sizeof answer)) return 0;
	Resolve(folder, answer, path, sizeof path);
	/* A name typed without an extension gets the default one, given bare ("wcp") or as a pattern
	 * ("*.tga"), of which the part after the last dot is the extension. */
	const char *name = strrchr(path, '/');
	const char *ext = ofn->DefaultExtension ? strrchr(ofn->DefaultExtension, '.') : NULL;
	ext = ext ? ext + 1 : ofn->DefaultExtension;
	if (ext && *ext && !strchr(name ? name : path, '.'))
		snprintf(path + strlen(path), sizeof path - strlen(path), ".%s", ext);
	snprintf(ofn->File, ofn->MaxFile, "%s", path);
	ofn->FilterIndex = 1;
	return 1;
}
