/* Stand-in for the app's native Swift bridge to ActivityKit ("__Internal"), which can't be had here.
 * It prints each call with its JSON (through the host's printer once the host sets it) and holds the
 * activities it started by id; an update or end of an id it does not hold returns false. */
#include <stdio.h>
#include <string.h>

#define MAX_ACTIVITIES 64
#define MAX_ID 128

static char activities[MAX_ACTIVITIES][MAX_ID];
static void (*printer)(const char *line);

void torveto_stub_set_printer(void (*print)(const char *line)) { printer = print; }

static int report(const char *call, const char *json, int accepted)
{
    char line[4096];
    snprintf(line, sizeof line, "live activity %s %s%s", call, json, accepted ? "" : " (no such activity)");
    if (printer) printer(line);
    else { puts(line); fflush(stdout); }
    return accepted;
}

/* The id is the first "id" string of the JSON the app serializes. */
static void id_of(const char *json, char *id)
{
    const char *p = strstr(json, "\"id\":\"");
    size_t n = 0;
    if (p) { p += 6; n = strcspn(p, "\""); if (n >= MAX_ID) n = MAX_ID - 1; memcpy(id, p, n); }
    id[n] = 0;
}

static int find(const char *id)
{
    for (int i = 0; i < MAX_ACTIVITIES; i++)
        if (activities[i][0] && strcmp(activities[i], id) == 0) return i;
    return -1;
}

int torveto_live_activity_start(const char *json)
{
    char id[MAX_ID];
    id_of(json, id);
    int i = find(id);
    for (int j = 0; i < 0 && j < MAX_ACTIVITIES; j++)
        if (!activities[j][0]) i = j;
    if (i < 0 || !id[0]) return report("start", json, 0);
    strcpy(activities[i], id);
    return report("start", json, 1);
}

int torveto_live_activity_update(const char *json)
{
    char id[MAX_ID];
    id_of(json, id);
    return report("update", json, find(id) >= 0);
}

int torveto_live_activity_end(const char *id, const char *json)
{
    int i = find(id);
    if (i >= 0) activities[i][0] = 0;
    return report("end", json, i >= 0);
}
