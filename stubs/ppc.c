/*
 * A plain stand-in for the pinpad and its maker's native library (PPC), built into libPPC.so so
 * that the program and its tests run without the device. It is not the maker's code: it follows
 * shared/ppc-native.md. What the customer does at the pinpad (keys pressed, card presented) comes
 * from PPC_STUB_ settings in the environment, read at each call; the rest is kept in static state.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { OK, NOT_OPEN, NO_PINPAD, INVALID, TIMEOUT, SEQUENCE, KEY_ERROR };

#define TEXT 4096
#define NEED_PORT() do { if (!port_open || !port_held) return NOT_OPEN; } while (0)

static int port_open, port_held;

/* A setting of the environment, NULL when unset or empty. */
static const char *setting(const char *name)
{
    const char *value = getenv(name);
    return value && *value ? value : NULL;
}

/* Writes text (NULL: nothing) into an output buffer of TEXT bytes. */
static void put(char *out, const char *text)
{
    snprintf(out, TEXT, "%s", text ? text : "");
}

static int is_pinpad(const char *port)
{
    const char *pinpad = setting("PPC_STUB_PORT");
    return pinpad && port && strcmp(pinpad, port) == 0;
}

int PPC_Error_Message_Debug(int dwResult, char *sMessage)
{
    static const char *messages[] = { "OK", "Port not open", "No pinpad on that port", "Invalid parameter",
        "Timeout", "Out of sequence", "Key or authentication error" };
    put(sMessage, dwResult >= 0 && dwResult < (int)(sizeof messages / sizeof *messages) ? messages[dwResult] : "Unknown error");
    return OK;
}

int PPC_FindPort(int bType, char *pbPort)
{
    (void)bType;
    put(pbPort, setting("PPC_STUB_PORT"));
    return setting("PPC_STUB_PORT") ? OK : NO_PINPAD;
}

int PPC_OpenSerial(const char *pbPort)
{
    if (!is_pinpad(pbPort)) return NO_PINPAD;
    port_open = port_held = 1;
    return OK;
}

int PPC_CloseSerial(void)
{
    if (!port_open) return NOT_OPEN;
    port_open = port_held = 0;
    return OK;
}

int PPC_PurgeSerial(void)
{
    NEED_PORT();
    return OK;
}

/* The first key of PPC_STUB_KEYS; without one, waits ulToutMs and times out. */
int PPC_GetByteSerial(int ulToutMs, int *bByte)
{
    const char *keys = setting("PPC_STUB_KEYS");
    *bByte = 0;
    NEED_PORT();
    if (!keys)
    {
        usleep(ulToutMs > 0 ? ulToutMs * 1000 : 0);
        return TIMEOUT;
    }
    *bByte = (unsigned char)keys[0];
    return OK;
}

int PPC_AliveTest(void)
{
    NEED_PORT();
    return OK;
}

int PP_TookCandle(const char *pbPort)
{
    return PPC_OpenSerial(pbPort);
}

int PP_PutCandle(void)
{
    if (!port_open) return NOT_OPEN;
    port_held = 0;
    return OK;
}
