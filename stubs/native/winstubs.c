/*
 * Stand-in for the Windows DLLs that the project P/Invokes (kernel32 and, later, wintrust, newdev,
 * user32 and advapi32), built as libwinstubs.so and mapped to those DLL names by the dllmaps in
 * Cyronor.*.dll.config. Each function does its work on this machine or from the machine
 * description that DESKUPDATE_MACHINE names.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/utsname.h>

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

typedef struct {
    uint8_t ACLineStatus;
    uint8_t BatteryFlag;
    uint8_t BatteryLifePercent;
    uint8_t SystemStatusFlag;
    uint32_t BatteryLifeTime;
    uint32_t BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

static uint32_t last_error;

uint32_t GetLastError(void) { return last_error; }

/* This machine's own processor: PROCESSOR_ARCHITECTURE_AMD64 9, INTEL 0, ARM64 12, ARM 5. */
void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    struct utsname name;
    memset(info, 0, sizeof *info);
    uname(&name);
    if (strcmp(name.machine, "x86_64") == 0) info->wProcessorArchitecture = 9;
    else if (strcmp(name.machine, "aarch64") == 0) info->wProcessorArchitecture = 12;
    else if (strncmp(name.machine, "arm", 3) == 0) info->wProcessorArchitecture = 5;
    else info->wProcessorArchitecture = 0;
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwAllocationGranularity = 65536;
    info->dwNumberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
}

/* Reads the whole machine description, or returns NULL. */
static char *read_machine(void)
{
    const char *path = getenv("DESKUPDATE_MACHINE");
    FILE *f = path ? fopen(path, "rb") : NULL;
    char *text;
    long size;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(1, size + 1);
    if (text && fread(text, 1, size, f) != (size_t)size) { free(text); text = NULL; }
    fclose(f);
    return text;
}

/* The string value of "key" in the JSON text, copied into value; 0 when absent. */
static int json_string(const char *text, const char *key, char *value, size_t size)
{
    char quoted[128];
    const char *p, *end;
    snprintf(quoted, sizeof quoted, "\"%s\"", key);
    p = strstr(text, quoted);
    if (!p) return 0;
    p = strchr(p + strlen(quoted), ':');
    if (!p || !(p = strchr(p, '"'))) return 0;
    end = strchr(++p, '"');
    if (!end || (size_t)(end - p) >= size) return 0;
    memcpy(value, p, end - p);
    value[end - p] = 0;
    return 1;
}

/* The machine description's "PowerSource": "Battery" means on battery, anything else on AC. */
int GetSystemPowerStatus(SYSTEM_POWER_STATUS *status)
{
    char *machine = read_machine();
    char source[32] = "";
    int battery;
    if (!machine) { last_error = 2; return 0; }
    battery = json_string(machine, "PowerSource", source, sizeof source) && strcmp(source, "Battery") == 0;
    free(machine);
    memset(status, 0, sizeof *status);
    status->ACLineStatus = battery ? 0 : 1;
    status->BatteryFlag = battery ? 1 : 128;
    status->BatteryLifePercent = battery ? 50 : 255;
    status->BatteryLifeTime = status->BatteryFullLifeTime = 0xFFFFFFFF;
    return 1;
}
