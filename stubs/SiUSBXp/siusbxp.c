/*
 * Stand-in for the USBXpress host library (SiUSBXp.dll) through which the server reaches the
 * liquid coolers: the calls of CAMV2.Core.KrakenFunctions.KrakenAPI, and no more. It touches no
 * hardware; what a device would do comes from three settings:
 *   CAMV2_COOLER_COUNT   number of coolers attached (default 0);
 *   CAMV2_COOLER_WRITES  file to which every SI_Write appends one line, "<device> <bytes in hex>"
 *                        (default cooler-writes.txt in the current folder);
 *   CAMV2_COOLER_READS   file whose line N (from 0) holds, in hex, the bytes device N answers to
 *                        every read (default cooler-reads.txt); read again on each call, so an edit
 *                        shows at the next read. A missing file or line means nothing to read.
 * Built into libSiUSBXp.so by build-and-test.sh; CAMV2.dll.config maps SiUSBXp.dll to it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SI_SUCCESS 0x00
#define SI_INVALID_HANDLE 0x01
#define SI_WRITE_ERROR 0x04
#define SI_INVALID_PARAMETER 0x06
#define SI_READ_TIMED_OUT 0x0d
#define SI_DEVICE_NOT_FOUND 0xFF
#define SI_RX_EMPTY 0x00
#define SI_RX_READY 0x02
#define MAX_DEVICES 64
#define MAX_FRAME 4096

static int opened[MAX_DEVICES];

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

static uint32_t device_count(void)
{
    long count = strtol(setting("CAMV2_COOLER_COUNT", "0"), NULL, 10);
    return count < 0 ? 0 : count > MAX_DEVICES ? MAX_DEVICES : (uint32_t)count;
}

/* A handle is the device number plus one, valid while that device is open. */
static int device_of(void *handle)
{
    intptr_t device = (intptr_t)handle - 1;
    return device >= 0 && device < MAX_DEVICES && opened[device] ? (int)device : -1;
}

/* The bytes device `device` answers, parsed from its line of the reads file; returns their count. */
static uint32_t answer_of(int device, unsigned char *frame)
{
    FILE *file = fopen(setting("CAMV2_COOLER_READS", "cooler-reads.txt"), "r");
    char line[MAX_FRAME * 3 + 2];
    uint32_t count = 0;
    int number = 0;
    if (!file)
        return 0;
    while (fgets(line, sizeof line, file))
    {
        if (number++ != device)
            continue;
        char *next = line, *end;
        for (unsigned long value = strtoul(next, &end, 16); end != next && count < MAX_FRAME; value = strtoul(next, &end, 16))
        {
            frame[count++] = (unsigned char)value;
            next = end;
        }
        break;
    }
    fclose(file);
    return count;
}

int SI_GetNumDevices(uint32_t *lpdwNumDevices)
{
    if (!lpdwNumDevices)
        return SI_INVALID_PARAMETER;
    *lpdwNumDevices = device_count();
    return *lpdwNumDevices ? SI_SUCCESS : SI_DEVICE_NOT_FOUND;
}

int SI_Open(uint32_t dwDevice, void **cyHandle)
{
    if (!cyHandle)
        return SI_INVALID_PARAMETER;
    if (dwDevice >= device_count())
        return SI_DEVICE_NOT_FOUND;
    opened[dwDevice] = 1;
    *cyHandle = (void *)(intptr_t)(dwDevice + 1);
    return SI_SUCCESS;
}

int SI_Close(void *cyHandle)
{
    int device = device_of(cyHandle);
    if (device < 0)
        return SI_INVALID_HANDLE;
    opened[device] = 0;
    return SI_SUCCESS;
}

int SI_SetTimeouts(uint32_t dwReadTimeout, uint32_t dwWriteTimeout)
{
    return SI_SUCCESS;
}

int SI_Write(void *cyHandle, const unsigned char *lpBuffer, uint32_t dwBytesToWrite, uint32_t *lpdwBytesWritten, void *o)
{
    int device = device_of(cyHandle);
    FILE *file;
    if (device < 0)
        return SI_INVALID_HANDLE;
    if (!lpBuffer || !lpdwBytesWritten || dwBytesToWrite == 0 || dwBytesToWrite > MAX_FRAME)
        return SI_INVALID_PARAMETER;
    file = fopen(setting("CAMV2_COOLER_WRITES", "cooler-writes.txt"), "a");
    if (!file)
        return SI_WRITE_ERROR;
    fprintf(file, "%d", device);
    for (uint32_t i = 0; i < dwBytesToWrite; i++)
        fprintf(file, " %02X", lpBuffer[i]);
    fputc('\n', file);
    fclose(file);
    *lpdwBytesWritten = dwBytesToWrite;
    return SI_SUCCESS;
}

int SI_Read(void *cyHandle, unsigned char *lpBuffer, uint32_t dwBytesToRead, uint32_t *lpdwBytesReturned, void *o)
{
    int device = device_of(cyHandle);
    unsigned char frame[MAX_FRAME];
    uint32_t count;
    if (device < 0)
        return SI_INVALID_HANDLE;
    if (!lpBuffer || !lpdwBytesReturned)
        return SI_INVALID_PARAMETER;
    count = answer_of(device, frame);
    if (count > dwBytesToRead)
        count = dwBytesToRead;
    memcpy(lpBuffer, frame, count);
    *lpdwBytesReturned = count;
    return count ? SI_SUCCESS : SI_READ_TIMED_OUT;
}

int SI_CheckRXQueue(void *cyHandle, uint32_t *lpdwNumBytesInQueue, uint32_t *lpdwQueueStatus)
{
    int device = device_of(cyHandle);
    unsigned char frame[MAX_FRAME];
    if (device < 0)
        return SI_INVALID_HANDLE;
    if (!lpdwNumBytesInQueue || !lpdwQueueStatus)
        return SI_INVALID_PARAMETER;
    *lpdwNumBytesInQueue = answer_of(device, frame);
    *lpdwQueueStatus = *lpdwNumBytesInQueue ? SI_RX_READY : SI_RX_EMPTY;
    return SI_SUCCESS;
}
