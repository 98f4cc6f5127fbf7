/*
 * A plain stand-in for the pinpad and its maker's native library (PPC), built into libPPC.so so
 * that the program and its tests run without the device. It is not the maker's code: it follows
 * shared/ppc-native.md. What the customer does at the pinpad (keys pressed, card presented) comes
 * from PPC_STUB_ settings in the environment, read at each call; the rest is kept in static state.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { OK, NOT_OPEN, NO_PINPAD, INVALID, TIMEOUT, SEQUENCE, KEY_ERROR };

#define TEXT 4096
#define NEED_PORT() do { if (!port_open || !port_held) return NOT_OPEN; } while (0)

static int port_open, port_held;

/* What the pinpad was told, read by SYS_StatusGet; PowerReset clears it. */
static struct
{
    int mode, backlight, led, locked, owner;
    char interface;
    int mag_armed, msc_armed;
    struct { char source, type; char value[256]; } bt[16];
    int bt_count;
} state;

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

/* Prints one line of what the pinpad shows or does. */
static int show(const char *function, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    printf("PINPAD %s: ", function);
    vprintf(format, args);
    printf("\n");
    fflush(stdout);
    va_end(args);
    return OK;
}

#define TEXT_OF(s) ((s) ? (s) : "")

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

int PPC_PowerReset(void)
{
    NEED_PORT();
    memset(&state, 0, sizeof state);
    return OK;
}

int PPC_GetSerialNumber(char *sSerialNumber)
{
    NEED_PORT();
    put(sSerialNumber, setting("PPC_STUB_SERIAL"));
    return OK;
}

int PPC_FWInfoGet(int eModule, char *sFWInfo)
{
    NEED_PORT();
    if (eModule != 0 && eModule != 1) return INVALID;
    put(sFWInfo, eModule == 0 ? "PPC stand-in firmware 1.0" : "PPC stand-in EMV kernel 1.0");
    return OK;
}

int PPC_GetFWInfo(char *sFWInfo) { return PPC_FWInfoGet(0, sFWInfo); }

int PPC_GetFWInfoEx(char *sFWInfo) { return PPC_FWInfoGet(0, sFWInfo); }

/* The machine's time as YYMMDDhhmmss. */
int PPC_RTCGet(int eRTC, char *sRTC)
{
    time_t now = time(NULL);
    NEED_PORT();
    if (eRTC != 0) return INVALID;
    strftime(sRTC, TEXT, "%y%m%d%H%M%S", localtime(&now));
    return OK;
}

int PPC_GetRTC(char *sRTC) { return PPC_RTCGet(0, sRTC); }

int PPC_SelStdPerfMode(int bMode)
{
    NEED_PORT();
    state.mode = bMode;
    return OK;
}

int PPC_OperationMode_Get(int *bMode)
{
    NEED_PORT();
    *bMode = state.mode;
    return OK;
}

int PPC_SYS_StatusGet(char *sStatus)
{
    NEED_PORT();
    snprintf(sStatus, TEXT, "mode=%d;interface=%c;backlight=%d;led=%d;locked=%d;owner=%d", state.mode,
        state.interface ? state.interface : '0', state.backlight, state.led, state.locked, state.owner);
    return OK;
}

int PPC_InterfaceConfig(char cConfig)
{
    NEED_PORT();
    state.interface = cConfig;
    return OK;
}

int PPC_LockDown(int bBackLight, int bLed, int bBeepType, int dwLockTimeout, const char *sMessage)
{
    NEED_PORT();
    state.locked = 1;
    return show("LockDown", "locked for %d s showing \"%s\" (backlight %d, LED %d, beep %d)",
        dwLockTimeout, TEXT_OF(sMessage), bBackLight, bLed, bBeepType);
}

int PPC_Sound(int usFrequency, int usDuration)
{
    NEED_PORT();
    return show("Sound", "%d Hz for %d ms", usFrequency, usDuration);
}

int PPC_ClearDisplay(void)
{
    NEED_PORT();
    return show("ClearDisplay", "display cleared");
}

int PPC_LCD_Clear(void)
{
    NEED_PORT();
    return show("LCD_Clear", "display cleared");
}

int PPC_LCD_DisplayString(int usXStart, int usYStart, int bFontSize, const char *szString)
{
    NEED_PORT();
    return show("LCD_DisplayString", "at %d,%d in font %d: %s", usXStart, usYStart, bFontSize, TEXT_OF(szString));
}

int PPC_SetIdlePrompt(const char *sPrompt1, const char *sPrompt2)
{
    NEED_PORT();
    return show("SetIdlePrompt", "%s / %s", TEXT_OF(sPrompt1), TEXT_OF(sPrompt2));
}

int PPC_SetProcessPrompt(const char *sPrompt)
{
    NEED_PORT();
    return show("SetProcessPrompt", "%s", TEXT_OF(sPrompt));
}

int PPC_DisplayString(int bLine, const char *sString)
{
    NEED_PORT();
    if (bLine < 1 || bLine > 4) return INVALID;
    return show("DisplayString", "line %d: %s", bLine, TEXT_OF(sString));
}

int PPC_DisplayString_4Lines(int usTimeout, const char *sStringLine1, const char *sStringLine2,
    const char *sStringLine3, const char *sStringLine4)
{
    NEED_PORT();
    return show("DisplayString_4Lines", "%s / %s / %s / %s for %d s", TEXT_OF(sStringLine1), TEXT_OF(sStringLine2),
        TEXT_OF(sStringLine3), TEXT_OF(sStringLine4), usTimeout);
}

int PPC_DisplayFormattedText(int ClearScreen, int bLine, int bColumn, const char *FormattedText)
{
    NEED_PORT();
    if (bLine < 1 || bLine > 4) return INVALID;
    return show("DisplayFormattedText", "%sline %d, column %d: %s", ClearScreen ? "cleared, " : "", bLine, bColumn,
        TEXT_OF(FormattedText));
}

int PPC_DisplayRotating(int bNumItems, const char *sItem1, const char *sItem2, const char *sItem3, const char *sItem4,
    const char *sItem5, const char *sItem6, const char *sItem7, const char *sItem8)
{
    const char *items[] = { sItem1, sItem2, sItem3, sItem4, sItem5, sItem6, sItem7, sItem8 };
    NEED_PORT();
    if (bNumItems < 1 || bNumItems > 8) return INVALID;
    for (int i = 0; i < bNumItems; i++) show("DisplayRotating", "%d of %d: %s", i + 1, bNumItems, TEXT_OF(items[i]));
    return OK;
}

int PPC_TransactionCompleted(void)
{
    NEED_PORT();
    return show("TransactionCompleted", "transaction completed");
}

int PPC_LCDBacklight(int bOnOff)
{
    NEED_PORT();
    state.backlight = bOnOff;
    return show("LCDBacklight", "backlight %s", bOnOff ? "on" : "off");
}

int PPC_IMG_Display(int usXStart, int usYStart, int usImageWidth, const unsigned char *pabImage, int usImageSize)
{
    NEED_PORT();
    if (!pabImage != !usImageSize || usImageSize < 0) return INVALID;
    return show("IMG_Display", "image of %d bytes, %d wide, at %d,%d", usImageSize, usImageWidth, usXStart, usYStart);
}

int PPC_SetLED(int bOnOff)
{
    NEED_PORT();
    state.led = bOnOff;
    return show("SetLED", "LED %s", bOnOff ? "on" : "off");
}

int PPC_SetLED_Opt(int bLED, int bOnOff)
{
    NEED_PORT();
    return show("SetLED_Opt", "LED %d %s", bLED, bOnOff ? "on" : "off");
}

int PPC_EMVDisplayString(const char *sString)
{
    NEED_PORT();
    return show("EMVDisplayString", "%s", TEXT_OF(sString));
}

int PPC_RequestKBDEntry(int bTimeout, int *bKey)
{
    const char *keys = setting("PPC_STUB_KEYS");
    NEED_PORT();
    if (!keys) return TIMEOUT;
    show("RequestKBDEntry", "key %c pressed within %d s", keys[0], bTimeout);
    *bKey = (unsigned char)keys[0];
    return OK;
}

int PPC_IntelligentMenuGen(const char *sTitle, int bNumItems, int bUseNumKeys, const char *sItem1, const char *sItem2,
    const char *sItem3, const char *sItem4, const char *sItem5, const char *sItem6, const char *sItem7,
    const char *sItem8, const char *sItem9, int *bSelection)
{
    const char *items[] = { sItem1, sItem2, sItem3, sItem4, sItem5, sItem6, sItem7, sItem8, sItem9 };
    const char *keys = setting("PPC_STUB_KEYS");
    NEED_PORT();
    if (bNumItems < 1 || bNumItems > 9) return INVALID;
    show("IntelligentMenuGen", "%s%s", TEXT_OF(sTitle), bUseNumKeys ? " (number keys)" : "");
    for (int i = 0; i < bNumItems; i++) show("IntelligentMenuGen", "%d. %s", i + 1, TEXT_OF(items[i]));
    if (!keys) return TIMEOUT;
    if (keys[0] < '1' || keys[0] > '0' + bNumItems) return INVALID;
    *bSelection = keys[0] - '0';
    return OK;
}

int PPC_DisplaySwipeCard(void)
{
    NEED_PORT();
    return show("DisplaySwipeCard", "please swipe the card");
}

int PPC_ActivateCardReader(int bTracks)
{
    NEED_PORT();
    return show("ActivateCardReader", "card reader on for tracks %d", bTracks);
}

int PPC_IgnoreCardSwipe(void)
{
    NEED_PORT();
    return show("IgnoreCardSwipe", "card reader off");
}

/* The card presented: its tracks, or TIMEOUT without one. */
static int read_tracks(char *sTrack1, char *sTrack2, char *sTrack3)
{
    if (!setting("PPC_STUB_TRACK2")) return TIMEOUT;
    put(sTrack1, setting("PPC_STUB_TRACK1"));
    put(sTrack2, setting("PPC_STUB_TRACK2"));
    if (sTrack3) put(sTrack3, setting("PPC_STUB_TRACK3"));
    return OK;
}

int PPC_ReadMagCard(int bTimeout, char *sTrack1, char *sTrack2, char *sTrack3)
{
    (void)bTimeout;
    NEED_PORT();
    return read_tracks(sTrack1, sTrack2, sTrack3);
}

/* A _Start/_Get/_Stop triple: arms, reads the card while armed, disarms. */
static int armed_start(int *armed)
{
    NEED_PORT();
    *armed = 1;
    return OK;
}

static int armed_get(int *armed, char *sTrack1, char *sTrack2, char *sTrack3)
{
    NEED_PORT();
    if (!*armed) return SEQUENCE;
    return read_tracks(sTrack1, sTrack2, sTrack3);
}

static int armed_stop(int *armed)
{
    NEED_PORT();
    if (!*armed) return SEQUENCE;
    *armed = 0;
    return OK;
}

int PPC_ReadMagCard_Start(int bTimeout) { (void)bTimeout; return armed_start(&state.mag_armed); }

int PPC_ReadMagCard_Get(char *sTrack1, char *sTrack2, char *sTrack3) { return armed_get(&state.mag_armed, sTrack1, sTrack2, sTrack3); }

int PPC_ReadMagCard_Stop(void) { return armed_stop(&state.mag_armed); }

int PPC_MSC_Read_Start(int ulTimeoutms) { (void)ulTimeoutms; return armed_start(&state.msc_armed); }

int PPC_MSC_Read_Get(char *sTrack1, char *sTrack2, char *sTrack3) { return armed_get(&state.msc_armed, sTrack1, sTrack2, sTrack3); }

int PPC_MSC_Read_Stop(void) { return armed_stop(&state.msc_armed); }

int PPC_BT_InformationSet(char cSourceInfo, char cTypeInfo, const char *bpValue)
{
    int i = 0;
    NEED_PORT();
    while (i < state.bt_count && (state.bt[i].source != cSourceInfo || state.bt[i].type != cTypeInfo)) i++;
    if (!bpValue || strlen(bpValue) >= sizeof state.bt[i].value || i == 16) return INVALID;
    state.bt[i].source = cSourceInfo;
    state.bt[i].type = cTypeInfo;
    strcpy(state.bt[i].value, bpValue);
    if (i == state.bt_count) state.bt_count++;
    return OK;
}

int PPC_BT_InformationGet(char cSourceInfo, char cTypeInfo, char *bpValue)
{
    NEED_PORT();
    for (int i = 0; i < state.bt_count; i++)
    {
        if (state.bt[i].source == cSourceInfo && state.bt[i].type == cTypeInfo)
        {
            put(bpValue, state.bt[i].value);
            return OK;
        }
    }
    return INVALID;
}

/* L lists the values kept, separated by ';'; C clears them. */
int PPC_BT_PairListManagement(char cTypeInfo, char *sPairList)
{
    NEED_PORT();
    if (cTypeInfo == 'C') state.bt_count = 0;
    else if (cTypeInfo != 'L') return INVALID;
    for (int i = 0, at = 0; i < state.bt_count; i++)
    {
        at += snprintf(sPairList + at, TEXT - at, "%s%s", i ? ";" : "", state.bt[i].value);
    }
    return OK;
}
