/* Stand-in for kernel32, the Windows loader: the three calls that SpeechSynthesizer declares, over
   dlopen. The build makes it kernel32.dll beside the assemblies that run the plugin, where .NET
   resolves DllImport("kernel32.dll"). */
#include <dlfcn.h>
#include <errno.h>
#include "utf16.h"

/* The path comes as UTF-16 (CharSet.Unicode). On failure errno is set, which .NET reads back as
   Marshal.GetLastWin32Error. */
void *LoadLibrary(const char16_t *fileName)
{
    char *path = Utf16ToUtf8(fileName);
    errno = 0;
    void *module = dlopen(path, RTLD_NOW);
    if (module == NULL && errno == 0)
        errno = ENOENT;
    free(path);
    return module;
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

/* Nonzero on success, as the Windows call. */
int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
