/* Stand-in for the Windows Bluetooth device functions (bthprops.cpl) that CommApiInterop calls.
 * It answers from the device list the managed stack stand-in (BluetoothStack.dll) hands it
 * through the StandIn_ functions. The structures have the layouts CommApiInterop marshals. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 64
#define MAX_SERVICES 32
#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NOT_FOUND 1168

typedef struct { uint16_t v[8]; } SYSTEMTIME_;

typedef struct {
    uint32_t dwSize;
    uint32_t alignment;
    uint8_t rgBytes[8];
    uint32_t ulClassofDevice;
    int32_t fConnected, fRemembered, fAuthenticated;
    SYSTEMTIME_ stLastSeen, stLastUsed;
    uint16_t szName[248];
} DEVICE_INFO;

typedef struct {
    uint32_t dwSize;
    int32_t fReturnAuthenticated, fReturnRemembered, fReturnUnknown, fReturnConnected, fIssueInquiry;
    uint8_t cTimeoutMultiplier;
    void *hRadio;
} SEARCH_PARAMS;

typedef struct {
    uint32_t dwSize;
    uint32_t cNumOfClasses;
    void *prgClassOfDevices;
    void *pszInfo;
    void *hwndParent;
    int32_t fForceAuthentication, fShowAuthenticated, fShowRemembered, fShowUnknown, fAddNewDeviceWizard, fSkipServicesPage;
    void *pfnDeviceCallback;
    void *pvParam;
    uint32_t cNumDevices;
    DEVICE_INFO *pDevices;
} SELECT_PARAMS;

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID_;

typedef struct {
    uint8_t plain6[6];
    uint16_t name[248];
    uint32_t cod;
    int32_t connected;
    int32_t services[MAX_SERVICES];
    int32_t serviceCount;
} DEVICE;

typedef struct {
    uint32_t dwSize;
    uint32_t alignment;
    uint8_t address[8];
    uint16_t szName[248];
    uint32_t ulClassofDevice;
    uint16_t lmpSubversion, manufacturer;
} RADIO_INFO;

static DEVICE devices[MAX_DEVICES];
static int deviceCount;
static int radioOn;
static DEVICE radio;
static int selection = -1;
static int propertiesShown;

static void copy_name(uint16_t *to, const uint16_t *from)
{
    int i = 0;
    if (from)
        for (; i < 247 && from[i]; i++) to[i] = from[i];
    to[i] = 0;
}

static void fill(DEVICE_INFO *info, const DEVICE *d)
{
    int i;
    uint32_t size = info->dwSize;
    memset(info, 0, sizeof *info);
    info->dwSize = size;
    for (i = 0; i < 6; i++) info->rgBytes[i] = d->plain6[5 - i];
    info->ulClassofDevice = d->cod;
    info->fConnected = d->connected;
    info->fRemembered = 1;
    info->fAuthenticated = 1;
    copy_name(info->szName, d->name);
}

static DEVICE *find(const uint8_t *raw8)
{
    int i, j;
    for (i = 0; i < deviceCount; i++) {
        for (j = 0; j < 6 && devices[i].plain6[j] == raw8[5 - j]; j++) ;
        if (j == 6) return &devices[i];
    }
    return NULL;
}

/* The control surface used by BluetoothStack.dll. */
void StandIn_SetRadio(const uint8_t *plain6, const uint16_t *name, int32_t on)
{
    memcpy(radio.plain6, plain6, 6);
    copy_name(radio.name, name);
    radio.cod = 0x10010C; /* a laptop computer */
    radioOn = on;
}

uint32_t BluetoothGetRadioInfo(void *handle, RADIO_INFO *info)
{
    int i;
    if (!handle || !radioOn) return ERROR_NOT_FOUND;
    memset(info->address, 0, 8);
    for (i = 0; i < 6; i++) info->address[i] = radio.plain6[5 - i];
    copy_name(info->szName, radio.name);
    info->ulClassofDevice = radio.cod;
    info->lmpSubversion = 0;
    info->manufacturer = 0;
    return ERROR_SUCCESS;
}
void StandIn_ClearDevices(void) { deviceCount = 0; selection = -1; }
void StandIn_SetSelection(int32_t index) { selection = index; }
int32_t StandIn_PropertiesShown(void) { return propertiesShown; }

void StandIn_AddDevice(const uint8_t *plain6, const uint16_t *name, uint32_t cod, int32_t connected, const int32_t *services, int32_t count)
{
    DEVICE *d;
    if (deviceCount == MAX_DEVICES) return;
    d = &devices[deviceCount++];
    memcpy(d->plain6, plain6, 6);
    copy_name(d->name, name);
    d->cod = cod;
    d->connected = connected;
    d->serviceCount = count < MAX_SERVICES ? count : MAX_SERVICES;
    memcpy(d->services, services, sizeof(int32_t) * d->serviceCount);
}

/* The Windows functions. */
uint32_t BluetoothGetDeviceInfo(void *radio, DEVICE_INFO *info)
{
    DEVICE *d = find(info->rgBytes);
    (void)radio;
    if (!d) return ERROR_NOT_FOUND;
    fill(info, d);
    return ERROR_SUCCESS;
}

uint32_t BluetoothEnumerateInstalledServices(void *radio, DEVICE_INFO *info, uint32_t *count, GUID_ *guids)
{
    static const uint8_t base[8] = { 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB };
    DEVICE *d = find(info->rgBytes);
    int i;
    (void)radio;
    if (!d) { *count = 0; return ERROR_NOT_FOUND; }
    if (!guids || *count < (uint32_t)d->serviceCount) { *count = d->serviceCount; return ERROR_MORE_DATA; }
    for (i = 0; i < d->serviceCount; i++) {
        guids[i].d1 = (uint32_t)d->services[i];
        guids[i].d2 = 0;
        guids[i].d3 = 0x1000;
        memcpy(guids[i].d4, base, 8);
    }
    *count = d->serviceCount;
    return ERROR_SUCCESS;
}

void *BluetoothFindFirstRadio(void *params, void **radio)
{
    (void)params;
    if (!radioOn) return NULL;
    *radio = (void *)1;
    return (void *)1;
}

int32_t BluetoothFindRadioClose(void *find) { return find != NULL; }

typedef struct { int next; } DEVICE_FIND;

int32_t BluetoothFindNextDevice(void *handle, DEVICE_INFO *info)
{
    DEVICE_FIND *f = handle;
    if (!f || f->next >= deviceCount) return 0;
    fill(info, &devices[f->next++]);
    return 1;
}

void *BluetoothFindFirstDevice(SEARCH_PARAMS *params, DEVICE_INFO *info)
{
    DEVICE_FIND *f;
    (void)params;
    if (deviceCount == 0) return NULL;
    f = calloc(1, sizeof *f);
    BluetoothFindNextDevice(f, info);
    return f;
}

int32_t BluetoothFindDeviceClose(void *handle) { free(handle); return 1; }

/* The picker: the device chosen with StandIn_SetSelection, or none (the user cancelled). */
int32_t BluetoothSelectDevices(SELECT_PARAMS *params)
{
    params->cNumDevices = 0;
    params->pDevices = NULL;
    if (selection < 0 || selection >= deviceCount) return 0;
    params->pDevices = calloc(1, sizeof(DEVICE_INFO));
    params->pDevices->dwSize = sizeof(DEVICE_INFO);
    fill(params->pDevices, &devices[selection]);
    params->cNumDevices = 1;
    return 1;
}

int32_t BluetoothSelectDevicesFree(SELECT_PARAMS *params)
{
    free(params->pDevices);
    params->pDevices = NULL;
    params->cNumDevices = 0;
    return 1;
}

int32_t BluetoothDisplayDeviceProperties(void *hwnd, DEVICE_INFO *info)
{
    (void)hwnd;
    if (!find(info->rgBytes)) return 0;
    propertiesShown++;
    return 1;
}

/* kernel32's CloseHandle for the radio handle BluetoothFindFirstRadio gives. */
int32_t StandIn_CloseHandle(void *handle) { return handle != NULL; }
