/* Stand-in for the Windows version: preloaded by stubs/run, uname() gives the real system with its
   release replaced by $WINVER (such as 6.1.7601 for Windows 7), which Mono reads as Environment.OSVersion. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *name)
{
    int (*real)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int result = real(name);
    const char *version = getenv("WINVER");

    if (result == 0 && version) {
        strncpy(name->release, version, sizeof name->release - 1);
        name->release[sizeof name->release - 1] = '\0';
    }
    return result;
}
