/* Stand-in for Steamworks' libsteam_api.so: only SteamAPI_IsSteamRunning, which src/SteamControllerFilter.cs
   calls to learn whether the Steam API is there (the library loads; the result itself is not used). Like the
   real one, it answers whether a Steam client runs: true when ~/.steam/steam.pid names a live process. */
#include <signal.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>

bool SteamAPI_IsSteamRunning(void) {
    char path[4096];
    int pid = 0;
    snprintf(path, sizeof path, "%s/.steam/steam.pid", getenv("HOME") ? getenv("HOME") : "");
    FILE *f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%d", &pid) != 1) pid = 0;
        fclose(f);
    }
    return pid > 0 && kill(pid, 0) == 0;
}
