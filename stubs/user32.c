/* Stand-in for the one user32.dll call TeamConnect makes, which Mono lacks: CursorsWatchdog's
   SystemParametersInfo. It reloads no cursors; it prints the call to stderr and returns 1. */
#include <stdio.h>

int SystemParametersInfo(unsigned int action, unsigned int param, unsigned int vparam, unsigned int init)
{
    fprintf(stderr, "user32 stand-in: SystemParametersInfo(0x%X, %u, %u, %u)\n", action, param, vparam, init);
    return 1;
}
