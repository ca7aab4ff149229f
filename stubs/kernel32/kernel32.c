/* Stand-in for Windows' kernel32: the three loader calls NativeLoader imports, over dlopen,
 * dlsym and dlclose. Built into libkernel32.so and found through LD_LIBRARY_PATH. */
#include <dlfcn.h>
#include <stddef.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name)
{
    if (module == NULL)
        return NULL;
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    if (module == NULL)
        return 0;
    return dlclose(module) == 0;
}
