/* Stand-in of the two kernel32 calls the add-in makes, for Mono off Windows (KeyShotExporter.dll.config maps
   kernel32.dll here): LoadLibrary opens a shared library, GetProcAddress finds one of its exports. */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *library, const char *name)
{
    return dlsym(library, name);
}
