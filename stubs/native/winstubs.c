/*
 * Stand-in for the Windows DLLs that the project P/Invokes (kernel32 and, later, wintrust, newdev,
 * user32 and advapi32), built as libwinstubs.so and mapped to those DLL names by the dllmaps in
 * Cyronor.*.dll.config. Each function does its work on this machine or from the machine
 * description that DESKUPDATE_MACHINE names; what the project reads of the Windows machine itself
 * (its processor, its power source) comes from that description alone.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/wait.h>
#include <spawn.h>

extern char **environ;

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

/*
 * The machine description's "Processor": x86 is PROCESSOR_ARCHITECTURE_INTEL 0, AMD64 9, ARM64 12;
 * no description or no such value is PROCESSOR_ARCHITECTURE_UNKNOWN 0xFFFF.
 */
void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    char *machine = read_machine();
    char processor[32] = "";
    memset(info, 0, sizeof *info);
    info->wProcessorArchitecture = 0xFFFF;
    if (machine && json_string(machine, "Processor", processor, sizeof processor)) {
        if (strcmp(processor, "x86") == 0) info->wProcessorArchitecture = 0;
        else if (strcmp(processor, "AMD64") == 0) info->wProcessorArchitecture = 9;
        else if (strcmp(processor, "ARM64") == 0) info->wProcessorArchitecture = 12;
    }
    free(machine);
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwAllocationGranularity = 65536;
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

/* Appends one line to the file that the environment variable names; 0 when it names none. */
static int record(const char *variable, const char *line)
{
    const char *path = getenv(variable);
    FILE *f = path ? fopen(path, "a") : NULL;
    if (!f) return 0;
    fprintf(f, "%s\n", line);
    fclose(f);
    return 1;
}

/* UTF-16 (as CharSet.Unicode marshals) to UTF-8. */
static void utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text && *text && n + 4 < size; text++) {
        uint32_t c = *text;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

typedef struct {
    uint32_t cbStruct;
    const char *pcwszFilePath; /* LPTStr, which Mono marshals as UTF-8 */
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    uint32_t dwStateAction;
    void *hWVTStateData;
    void *pwszURLReference;
    uint32_t dwProvFlags;
    uint32_t dwUIContext;
} WINTRUST_DATA;

#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004u
#define CERT_E_UNTRUSTEDROOT 0x800B0109u

/*
 * Wintrust: verifies the file's Authenticode signature and its chain with "osslsigncode verify"
 * against the CA file that DESKUPDATE_TRUSTED_CA names; 0 only for a valid signature.
 */
uint32_t WinVerifyTrust(void *hwnd, void *action, WINTRUST_DATA *data)
{
    const char *ca = getenv("DESKUPDATE_TRUSTED_CA");
    char *argv[] = { "osslsigncode", "verify", "-in", NULL, "-CAfile", NULL, NULL };
    pid_t pid;
    int status;
    posix_spawn_file_actions_t actions;
    if (!ca || !data || data->dwUnionChoice != 1 || !data->pFile || !data->pFile->pcwszFilePath)
        return CERT_E_UNTRUSTEDROOT;
    argv[3] = (char *)data->pFile->pcwszFilePath;
    argv[5] = (char *)ca;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", 1, 0);
    posix_spawn_file_actions_addopen(&actions, 2, "/dev/null", 1, 0);
    status = posix_spawnp(&pid, "osslsigncode", &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    if (status != 0 || waitpid(pid, &status, 0) < 0) return TRUST_E_SUBJECT_NOT_TRUSTED;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}

/*
 * newdev: records the INF as installed in the driver store file that DESKUPDATE_DRIVER_STORE
 * names. A reboot is needed when the INF asks for one (a line "Reboot" or "Restart").
 */
int DiInstallDriver(void *hwnd, const uint16_t *infPath, uint32_t flags, int *needReboot)
{
    char path[4096], line[512];
    FILE *inf;
    int reboot = 0;
    utf8(infPath, path, sizeof path);
    if (!(inf = fopen(path, "r"))) { last_error = 2; return 0; }
    while (fgets(line, sizeof line, inf)) {
        char *p = line;
        while (*p == ' ' || *p == '\t') p++;
        if (strncasecmp(p, "Reboot", 6) == 0 || strncasecmp(p, "Restart", 7) == 0) reboot = 1;
    }
    fclose(inf);
    if (!record("DESKUPDATE_DRIVER_STORE", path)) { last_error = 5; return 0; }
    if (needReboot) *needReboot = reboot;
    return 1;
}

int DiInstallDriverW(void *hwnd, const uint16_t *infPath, uint32_t flags, int *needReboot)
{
    return DiInstallDriver(hwnd, infPath, flags, needReboot);
}

/* user32: records the shutdown or restart that was asked for; nothing is powered off. */
int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    char line[64];
    snprintf(line, sizeof line, "ExitWindowsEx %u", flags);
    if (!record("DESKUPDATE_SHUTDOWN_LOG", line)) { last_error = 5; return 0; }
    return 1;
}

/* advapi32: the process token and the shutdown privilege (LUID 19) it enables. */
int OpenProcessToken(void *process, uint32_t access, void **token)
{
    *token = (void *)1;
    return 1;
}

int LookupPrivilegeValueW(const uint16_t *system, const uint16_t *name, uint32_t *luid)
{
    char privilege[64];
    utf8(name, privilege, sizeof privilege);
    if (strcmp(privilege, "SeShutdownPrivilege") != 0) { last_error = 1313; return 0; }
    luid[0] = 19;
    luid[1] = 0;
    return 1;
}

int LookupPrivilegeValue(const uint16_t *system, const uint16_t *name, uint32_t *luid)
{
    return LookupPrivilegeValueW(system, name, luid);
}

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, uint32_t length, void *previous, void *returned)
{
    return token == (void *)1;
}
