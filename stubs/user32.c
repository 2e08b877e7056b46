/*
 * Stand-in for the Windows user32.dll, for Mono on Linux. Program.hideConsoleWindow calls
 * FindWindow and ShowWindow to hide the console window; there is no window of that class here,
 * so FindWindow finds none and ShowWindow hides nothing. The build compiles this file into
 * libuser32.dll.so beside etaxHelpUtility.exe, where Mono looks for "user32.dll".
 */
#include <stddef.h>

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpClassName;
	(void)lpWindowName;
	return NULL;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
	(void)hWnd;
	(void)nCmdShow;
	return 0;
}
