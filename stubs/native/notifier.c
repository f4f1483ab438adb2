/*
 * Stand-in for DeskUpdate's notifier, deskupdatenotifier.exe: records in the file that
 * DESKUPDATE_NOTIFIER_LOG names that it started, then runs until it is stopped. It is a native
 * program so that its process carries its own name, which ducmd stops it by.
 */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(void)
{
    const char *log = getenv("DESKUPDATE_NOTIFIER_LOG");
    FILE *f = log ? fopen(log, "a") : NULL;
    if (f) {
        fprintf(f, "started %d\n", (int)getpid());
        fclose(f);
    }
    /* Like the Windows program, it holds no console: the standard streams it was given close. */
    fclose(stdin);
    fclose(stdout);
    fclose(stderr);
    for (;;) pause();
}
