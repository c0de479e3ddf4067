/*
 * Stand-in for the two Windows functions that AutoCompleteComboBox calls, which Mono can't have:
 * User32.dll's GetComboBoxInfo and Shlwapi.dll's SHAutoComplete. It is not Windows. Built into
 * libUser32.so and libShlwapi.so beside the program, so that Mono finds those DLL names.
 * Mono's combo box has no native parts to report, so GetComboBoxInfo returns false (and the box
 * never asks for shell autocompletion); SHAutoComplete does nothing.
 */
#include <stdint.h>

int GetComboBoxInfo(void *hwndCombo, void *pcbi)
{
	return 0;
}

void SHAutoComplete(void *hwndEdit, intptr_t flags)
{
}
