/*
 * Stand-in for the DeskUpdate application, which the notifier starts as
 * InstallPath\DeskUpdate.exe with /startscanweb or /settings. It appends its arguments as one
 * line to DeskUpdate.log beside itself, stays running a few seconds as its open window would,
 * and exits.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define SECONDS_OPEN 3

int main(int argc, char **argv)
{
    char path[4096];
    char *slash;
    FILE *log;
    int i;
    ssize_t length = readlink("/proc/self/exe", path, sizeof(path) - sizeof("DeskUpdate.log"));
    if (length <= 0)
    {
        return 1;
    }
    path[length] = '\0';
    slash = strrchr(path, '/');
    strcpy(slash + 1, "DeskUpdate.log");
    log = fopen(path, "a");
    if (log == NULL)
    {
        return 1;
    }
    for (i = 1; i < argc; i++)
    {
        fprintf(log, i > 1 ? " %s" : "%s", argv[i]);
    }
    fputc('\n', log);
    fclose(log);
    sleep(SECONDS_OPEN);
    return 0;
}
