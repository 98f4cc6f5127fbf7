/*
 * A plain stand-in for the pinpad and its maker's native library (PPC), built into libPPC.so so
 * that the program and its tests run without the device. It is not the maker's code: it follows
 * shared/ppc-native.md. What the customer does at the pinpad (keys pressed, card presented) comes
 * from PPC_STUB_ settings in the environment, read at each call; the rest is kept in static state.
 * Its keys, PIN blocks and encryption are real 2-key 3DES and DUKPT, through OpenSSL's libcrypto.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#define OPENSSL_SUPPRESS_DEPRECATED
#include <openssl/des.h>
#include <openssl/rand.h>

enum { OK, NOT_OPEN, NO_PINPAD, INVALID, TIMEOUT, SEQUENCE, KEY_ERROR };

#define TEXT 4096
#define NEED_PORT() do { if (!port_open || !port_held) return NOT_OPEN; } while (0)

static int port_open, port_held;

/* What the pinpad was told and is doing; PowerReset clears it. */
static struct
{
    int mode, backlight, led, locked, owner;
    char interface;
    int mag_armed, msc_armed;
    struct { char source, type; char value[256]; } bt[16];
    int bt_count;
    char aids[TEXT], timestamp[64];
    int emv_step, nb_started, password_started;
    char nb_amount[13];
    int mf_ready, mf_open[16];
    unsigned char mf_block[64][16], mf_key[16][2][6];
    int mf_flags[16];
    int pin_started, pin_min, pin_max, ksn_used, tracks_armed, owner_step;
    unsigned char tracks_key[16];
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

/* Hex text to bytes: the byte count, or -1 when it is not hex or longer than max bytes. */
static int unhex(const char *hex, unsigned char *out, int max)
{
    int length = hex ? (int)strlen(hex) : 0;
    unsigned int byte;
    if (length % 2 || length / 2 > max) return -1;
    for (int i = 0; i < length / 2; i++)
    {
        if (!strchr("0123456789abcdefABCDEF", hex[2 * i]) || !strchr("0123456789abcdefABCDEF", hex[2 * i + 1])
            || sscanf(hex + 2 * i, "%2x", &byte) != 1) return -1;
        out[i] = (unsigned char)byte;
    }
    return length / 2;
}

/* Bytes to upper case hex text. */
static char *tohex(const unsigned char *bytes, int length, char *out)
{
    for (int i = 0; i < length; i++) sprintf(out + 2 * i, "%02X", bytes[i]);
    out[2 * length] = 0;
    return out;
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

/* The card presented, or NULL: PAN and expiry come from track 2, PAN=YYMM... */
static const char *card(void)
{
    return setting("PPC_STUB_TRACK2");
}

/* Appends tag, length and value (hex) to a BER-TLV list. */
static void tlv(char *out, const char *tag, const char *value)
{
    size_t at = strlen(out);
    snprintf(out + at, TEXT - at, "%s%02X%s", tag, (unsigned)(strlen(value) / 2), value);
}

/* The value the card holds for tag 5A, 57 or 5F24, in hex; NULL for any other tag. */
static const char *card_tag(const char *tag, char *value)
{
    const char *track2 = card(), *separator = strchr(track2, '=');
    size_t pan = separator ? (size_t)(separator - track2) : strlen(track2);
    if (strcmp(tag, "5F24") == 0)
    {
        int year = separator ? atoi((char[3]){ separator[1], separator[2], 0 }) : 0;
        int month = separator ? atoi((char[3]){ separator[3], separator[4], 0 }) : 0;
        int last = month == 2 ? (year % 4 ? 28 : 29) : month == 4 || month == 6 || month == 9 || month == 11 ? 30 : 31;
        if (!separator || strlen(separator) < 5 || month < 1 || month > 12) return NULL;
        sprintf(value, "%.4s%02d", separator + 1, last);
        return value;
    }
    if (strcmp(tag, "5A") && strcmp(tag, "57")) return NULL;
    snprintf(value, 80, "%.*s", (int)(strcmp(tag, "5A") ? strlen(track2) : pan), track2);
    for (char *c = value; *c; c++) if (*c == '=') *c = 'D';
    if (strlen(value) % 2) strcat(value, "F");
    return value;
}

/* BER-TLV of each tag in tags (hex, one after another) that the card holds. */
static int card_tags(const char *tags, char *out)
{
    unsigned char bytes[256];
    char tag[16], value[128];
    int length = unhex(tags, bytes, sizeof bytes);
    if (length < 0) return INVALID;
    for (int i = 0; i < length;)
    {
        int start = i++;
        if ((bytes[start] & 0x1F) == 0x1F) while (i < length && bytes[i++] & 0x80) {}
        if (i - start > 4) return INVALID;
        if (card_tag(tohex(bytes + start, i - start, tag), value)) tlv(out, tag, value);
    }
    return OK;
}

int PPC_CheckSMC(int bReader)
{
    (void)bReader;
    NEED_PORT();
    return card() ? OK : TIMEOUT;
}

int PPC_InitSMC(int bReader) { return PPC_CheckSMC(bReader); }

int PPC_ResetSMC(int bReader, char *sATR)
{
    int result = PPC_CheckSMC(bReader);
    if (result == OK) put(sATR, "3B6800000073C84013009000");
    return result;
}

/* Answers 9000 to SELECT (00A4...) and 6D00 to any other APDU. */
int PPC_SendSMCDataCmd(int bReader, const char *sCmd, char *sResponse)
{
    unsigned char apdu[261];
    int result = PPC_CheckSMC(bReader);
    if (result != OK) return result;
    if (unhex(sCmd, apdu, sizeof apdu) < 4) return INVALID;
    put(sResponse, apdu[0] == 0x00 && apdu[1] == 0xA4 ? "9000" : "6D00");
    return OK;
}

int PPC_SMC_ReadTracks(int bReader, const char *sMsgInsert, const char *sMsgProcessing, char *sTrack1, char *sTrack2)
{
    (void)bReader;
    NEED_PORT();
    show("SMC_ReadTracks", "%s / %s", TEXT_OF(sMsgInsert), TEXT_OF(sMsgProcessing));
    return read_tracks(sTrack1, sTrack2, NULL);
}

int PPC_SMC_EMV_TagsGet(int bReader, const char *szTags, const char *szAID, char *szTagsData)
{
    int result = PPC_CheckSMC(bReader);
    (void)szAID;
    return result == OK ? card_tags(szTags, szTagsData) : result;
}

int PPC_SMC_EMV_AIDGet(int bReader, char *szAIDList)
{
    (void)bReader;
    NEED_PORT();
    put(szAIDList, state.aids);
    return OK;
}

/* Keeps the AIDs (hex, separated by ';', spaces or new lines) and the time stamp of the tables. */
static int load_tables(const char *timestamp, const char *aids)
{
    char copy[TEXT];
    unsigned char aid[16];
    put(copy, aids);
    state.aids[0] = 0;
    for (char *next = strtok(copy, "; \t\r\n"); next; next = strtok(NULL, "; \t\r\n"))
    {
        if (unhex(next, aid, sizeof aid) < 5) return state.aids[0] = 0, INVALID;
        snprintf(state.aids + strlen(state.aids), TEXT - strlen(state.aids), "%s%s", state.aids[0] ? ";" : "", next);
    }
    snprintf(state.timestamp, sizeof state.timestamp, "%s", TEXT_OF(timestamp));
    return state.aids[0] ? OK : INVALID;
}

/* The file holds the time stamp, then the AIDs. */
int PPC_SetEMVTableFile(const char *sPath)
{
    char text[TEXT] = "", *aids;
    FILE *file = sPath ? fopen(sPath, "r") : NULL;
    NEED_PORT();
    if (!file) return INVALID;
    text[fread(text, 1, sizeof text - 1, file)] = 0;
    fclose(file);
    aids = text + strcspn(text, "; \t\r\n");
    if (*aids) *aids++ = 0;
    return load_tables(text, aids);
}

int PPC_EMVTableLoad_Buffer(const char *sNetwork, const char *sTimeStamp, const char *pabTableDataAID,
    const char *pabTableDataPBK, const char *pabTableDataREV)
{
    (void)sNetwork, (void)pabTableDataPBK, (void)pabTableDataREV;
    NEED_PORT();
    return load_tables(sTimeStamp, pabTableDataAID);
}

int PPC_EMVTimeStampConfig(int eAction, const char *szTimeStampValue, char *szTimeStamp)
{
    NEED_PORT();
    if (eAction == 1 && szTimeStampValue) snprintf(state.timestamp, sizeof state.timestamp, "%s", szTimeStampValue);
    else if (eAction != 0) return INVALID;
    put(szTimeStamp, state.timestamp);
    return OK;
}

int PPC_EMV_ModuleInfoGet(unsigned char eNetwork, char *sModuleInfo)
{
    int count = 0;
    (void)eNetwork;
    NEED_PORT();
    for (const char *c = state.aids; *c; c++) count += *c == ';';
    snprintf(sModuleInfo, TEXT, "timestamp=%s;aids=%d", state.timestamp, state.aids[0] ? count + 1 : 0);
    return OK;
}

/* An amount of up to 12 digits, as the 12 digits of tags 9F02 and 9F03. */
static int amount(const char *text, char *out)
{
    size_t length = strlen(TEXT_OF(text));
    if (length > 12 || strspn(TEXT_OF(text), "0123456789") != length) return INVALID;
    sprintf(out, "%012lld", atoll(TEXT_OF(text)));
    return OK;
}

/* Reads the card for a sale of that amount: TLV 5A, 57, 5F24 and 9F02. */
static int emv_card(const char *sale, char *sOutput)
{
    if (!state.aids[0]) return SEQUENCE;
    if (!card()) return TIMEOUT;
    card_tags("5A575F24", sOutput);
    tlv(sOutput, "9F02", sale);
    state.emv_step = 1;
    return OK;
}

int PPC_GetEMVCard(int bTimeout, int bNetwork, int bAppType, const char *sIniAmount, const char *sDate,
    const char *sHour, const char *sTimeStamp, char *sOutput)
{
    char sale[13];
    (void)bTimeout, (void)bNetwork, (void)bAppType, (void)sDate, (void)sHour, (void)sTimeStamp;
    NEED_PORT();
    return amount(sIniAmount, sale) ? INVALID : emv_card(sale, sOutput);
}

int PPC_StartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, const char *sIniAmount, const char *sDate,
    const char *sHour, const char *sTimeStamp)
{
    (void)bTimeout, (void)bNetworkType, (void)bAppType, (void)sDate, (void)sHour, (void)sTimeStamp;
    NEED_PORT();
    if (amount(sIniAmount, state.nb_amount)) return INVALID;
    state.nb_started = 1;
    return OK;
}

int PPC_RestartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, const char *sIniAmount, const char *sDate,
    const char *sHour, const char *sTimeStamp)
{
    return PPC_StartGetEMVCard_NB(bTimeout, bNetworkType, bAppType, sIniAmount, sDate, sHour, sTimeStamp);
}

int PPC_GetEMVCard_NB(char *sOutput)
{
    NEED_PORT();
    return state.nb_started ? emv_card(state.nb_amount, sOutput) : SEQUENCE;
}

/* After the card is read: the final and cash back amounts, and 9F27 80 (go online). */
int PPC_CheckEMVCard(int bTimeout, const char *sFinalAmount, const char *sCashBackAmount, int bExceptList,
    int bAlwaysOnline, int bPINReq, int bEncMode, int bIndex, const char *sEncWK, int bEMVRisk,
    const char *sFloorLimit, int bTargetPerc, const char *sThresValue, int bMaxTargetPerc,
    const char *sAcquirerParam, const char *sInTags, const char *sOptTags, char *sOutput)
{
    char final[13], cashback[13];
    (void)bTimeout, (void)bExceptList, (void)bAlwaysOnline, (void)bPINReq, (void)bEncMode, (void)bIndex, (void)sEncWK;
    (void)bEMVRisk, (void)sFloorLimit, (void)bTargetPerc, (void)sThresValue, (void)bMaxTargetPerc;
    (void)sAcquirerParam, (void)sInTags, (void)sOptTags;
    NEED_PORT();
    if (state.emv_step != 1) return SEQUENCE;
    if (amount(sFinalAmount, final) || amount(sCashBackAmount, cashback)) return INVALID;
    tlv(sOutput, "9F02", final);
    tlv(sOutput, "9F03", cashback);
    tlv(sOutput, "9F27", "80");
    state.emv_step = 2;
    return OK;
}

/* After the check: 9F27 40 (approved) when the host answered and approved, else 00 (declined). */
int PPC_FinishEMVCard(int bHostComm, int bGradeIssuer, int bAuthRespCode, const char *sRecvData,
    const char *sInTags, char *sOutput)
{
    (void)bGradeIssuer, (void)sRecvData, (void)sInTags;
    NEED_PORT();
    if (state.emv_step != 2) return SEQUENCE;
    tlv(sOutput, "9F27", bHostComm == 0 && bAuthRespCode == 0 ? "40" : "00");
    state.emv_step = 0;
    return OK;
}

int PPC_CancelEMVTask(void)
{
    NEED_PORT();
    state.emv_step = state.nb_started = 0;
    return OK;
}

int PPC_RemoveCard(int bTimeout, const char *sMessage)
{
    (void)bTimeout;
    NEED_PORT();
    state.emv_step = state.nb_started = 0;
    return show("RemoveCard", "%s", sMessage ? sMessage : "please remove the card");
}

int PPC_ChangeEMVCardPasswordStart(const char *sAppAID, const char *sTagList, char *sOutput)
{
    int result;
    (void)sAppAID;
    NEED_PORT();
    if (!card()) return TIMEOUT;
    if ((result = card_tags(sTagList, sOutput)) == OK) state.password_started = 1;
    return result;
}

int PPC_ChangeEMVCardPasswordFinish(int uiFlags, const char *sNewEncPIN, const char *sUnblockMAC, char *sOutput)
{
    (void)uiFlags, (void)sUnblockMAC;
    NEED_PORT();
    if (!state.password_started) return SEQUENCE;
    if (!sNewEncPIN || !*sNewEncPIN) return INVALID;
    put(sOutput, "9000");
    state.password_started = 0;
    return OK;
}

int PPC_ChangeEMVCardPasswordStop(void)
{
    NEED_PORT();
    if (!state.password_started) return SEQUENCE;
    state.password_started = 0;
    return OK;
}

/* The Mifare 1K card: 16 sectors of 4 blocks, keys A and B FFFFFFFFFFFF until changed. */
static void mf_ready(void)
{
    if (!state.mf_ready) memset(state.mf_key, 0xFF, sizeof state.mf_key);
    state.mf_ready = 1;
}

/* The sector of a block that MF_Authenticate opened; -1 when it is not open (or no block). */
static int mf_open(int block)
{
    return block >= 0 && block < 64 && state.mf_open[block / 4] ? block / 4 : -1;
}

int PPC_MF_Activate(char *szSerialNumber)
{
    NEED_PORT();
    if (!setting("PPC_STUB_MIFARE")) return TIMEOUT;
    memset(state.mf_open, 0, sizeof state.mf_open);
    put(szSerialNumber, setting("PPC_STUB_MIFARE"));
    return OK;
}

int PPC_MF_Authenticate(int usBlockAddress, int cType, const char *szKey, const char *szSerialNumber)
{
    unsigned char key[6];
    NEED_PORT();
    mf_ready();
    if (usBlockAddress < 0 || usBlockAddress > 63 || (cType != 0 && cType != 1)) return INVALID;
    if (!setting("PPC_STUB_MIFARE")) return TIMEOUT;
    state.mf_open[usBlockAddress / 4] = unhex(szKey, key, 6) == 6 && !memcmp(key, state.mf_key[usBlockAddress / 4][cType], 6)
        && szSerialNumber && !strcasecmp(szSerialNumber, setting("PPC_STUB_MIFARE"));
    return state.mf_open[usBlockAddress / 4] ? OK : KEY_ERROR;
}

int PPC_MF_DataRead(int usBlockAddress, int bBlockByte, int dwDataLen, char *szData)
{
    NEED_PORT();
    if (mf_open(usBlockAddress) < 0) return KEY_ERROR;
    if (bBlockByte < 0 || dwDataLen < 0 || bBlockByte + dwDataLen > 16) return INVALID;
    tohex(state.mf_block[usBlockAddress] + bBlockByte, dwDataLen, szData);
    return OK;
}

int PPC_MF_DataWrite(int usBlockAddress, int bBlockByte, int dwDataLen, const char *szData)
{
    unsigned char data[16];
    NEED_PORT();
    if (mf_open(usBlockAddress) < 0) return KEY_ERROR;
    if (bBlockByte < 0 || dwDataLen < 0 || bBlockByte + dwDataLen > 16 || unhex(szData, data, 16) != dwDataLen) return INVALID;
    memcpy(state.mf_block[usBlockAddress] + bBlockByte, data, dwDataLen);
    return OK;
}

/* A value block keeps its value in its first 4 bytes, little endian. */
int PPC_MF_ValueCommand(int usBlockOrigin, int usBlockDestination, const char *cOperation, int iValue)
{
    unsigned char *from, *to;
    unsigned int value;
    NEED_PORT();
    if (mf_open(usBlockOrigin) < 0 || mf_open(usBlockDestination) < 0) return KEY_ERROR;
    from = state.mf_block[usBlockOrigin], to = state.mf_block[usBlockDestination];
    value = from[0] | from[1] << 8 | from[2] << 16 | (unsigned int)from[3] << 24;
    if (!cOperation || strlen(cOperation) != 1 || !strchr("+-=", *cOperation)) return INVALID;
    value += *cOperation == '+' ? (unsigned int)iValue : *cOperation == '-' ? -(unsigned int)iValue : 0;
    for (int i = 0; i < 4; i++) to[i] = (unsigned char)(value >> 8 * i);
    return OK;
}

int PPC_MF_BlockConfigGet(int usBlockAddress, char *szKeyA, char *szKeyB, int *bConfiFlags)
{
    NEED_PORT();
    mf_ready();
    if (usBlockAddress < 0 || usBlockAddress > 63) return INVALID;
    tohex(state.mf_key[usBlockAddress / 4][0], 6, szKeyA);
    tohex(state.mf_key[usBlockAddress / 4][1], 6, szKeyB);
    *bConfiFlags = state.mf_flags[usBlockAddress / 4];
    return OK;
}

int PPC_MF_KeyChange(int usBlockAddress, const char *szKeyA, const char *szKeyB)
{
    unsigned char keys[2][6];
    int sector = mf_open(usBlockAddress);
    NEED_PORT();
    if (sector < 0) return KEY_ERROR;
    if (unhex(szKeyA, keys[0], 6) != 6 || unhex(szKeyB, keys[1], 6) != 6) return INVALID;
    memcpy(state.mf_key[sector], keys, sizeof keys);
    return OK;
}

int PPC_MF_BlockConfigSet(int usBlockAddress, const char *szKeyA, const char *szKeyB, int bConfiFlags)
{
    int result = PPC_MF_KeyChange(usBlockAddress, szKeyA, szKeyB);
    if (result == OK) state.mf_flags[usBlockAddress / 4] = bConfiFlags;
    return result;
}

/* 2-key 3DES of length bytes (a multiple of 8), in ECB or in CBC from a zero IV; in may be out. */
static void tdes(const unsigned char *key, const unsigned char *in, unsigned char *out, int length, int encrypt, int cbc)
{
    DES_key_schedule left, right;
    DES_cblock chain = { 0 }, block, saved;
    DES_set_key_unchecked((const_DES_cblock *)key, &left);
    DES_set_key_unchecked((const_DES_cblock *)(key + 8), &right);
    for (int i = 0; i < length; i += 8)
    {
        memcpy(block, in + i, 8);
        memcpy(saved, block, 8);
        for (int j = 0; j < 8 && cbc && encrypt; j++) block[j] ^= chain[j];
        DES_ecb3_encrypt(&block, (DES_cblock *)(out + i), &left, &right, &left, encrypt ? DES_ENCRYPT : DES_DECRYPT);
        for (int j = 0; j < 8 && cbc && !encrypt; j++) out[i + j] ^= chain[j];
        memcpy(chain, encrypt ? out + i : saved, 8);
    }
}

/* The working key: encrypted (32 hex) decrypted with the master key (32 hex). */
static int working_key(const char *master, const char *encrypted, unsigned char *key)
{
    unsigned char master_key[16];
    if (!master) return KEY_ERROR;
    if (unhex(master, master_key, 16) != 16 || unhex(encrypted, key, 16) != 16) return INVALID;
    tdes(master_key, key, key, 16, 0, 0);
    return OK;
}

/* The PAN field of ISO 9564 format 0: the 12 rightmost digits without the check digit. */
static int pan_field(const char *pan, unsigned char *field)
{
    char text[17] = "0000000000000000";
    size_t length = strlen(TEXT_OF(pan)), take;
    if (length < 2 || strspn(pan, "0123456789") != length) return INVALID;
    take = length - 1 > 12 ? 12 : length - 1;
    memcpy(text + 16 - take, pan + length - 1 - take, take);
    unhex(text, field, 8);
    return OK;
}

/* The clear ISO 9564 format 0 PIN block: PIN field XOR PAN field. */
static int clear_block(const char *pin, const char *pan, unsigned char *block)
{
    char text[17];
    unsigned char field[8];
    size_t length = strlen(pin);
    if (length < 4 || length > 12 || pan_field(pan, field)) return INVALID;
    snprintf(text, sizeof text, "0%X%sFFFFFFFFFFFF", (unsigned)length, pin);
    unhex(text, block, 8);
    for (int i = 0; i < 8; i++) block[i] ^= field[i];
    return OK;
}

/* The PIN of a clear format 0 block; INVALID when the block is not one. */
static int read_pin(unsigned char *block, const char *pan, char *sPIN)
{
    char text[17];
    unsigned char field[8];
    int length;
    if (pan_field(pan, field)) return INVALID;
    for (int i = 0; i < 8; i++) block[i] ^= field[i];
    tohex(block, 8, text);
    length = text[1] <= '9' ? text[1] - '0' : text[1] - 'A' + 10;
    if (text[0] != '0' || length < 4 || length > 12 || (int)strspn(text + 2, "0123456789") < length) return INVALID;
    snprintf(sPIN, TEXT, "%.*s", length, text + 2);
    return OK;
}

static const unsigned char key_variant[16] = { 0xC0, 0xC0, 0xC0, 0xC0, 0, 0, 0, 0, 0xC0, 0xC0, 0xC0, 0xC0, 0, 0, 0, 0 };

/* ANSI X9.24 (2-key TDEA): the key of the next counter bit, from the key and the KSN register. */
static void next_key(unsigned char *key, const unsigned char *reg)
{
    unsigned char result[16], varied[16], half[8];
    DES_key_schedule schedule;
    for (int left = 0; left < 2; left++)
    {
        for (int i = 0; i < 16; i++) varied[i] = key[i] ^ (left ? key_variant[i] : 0);
        for (int i = 0; i < 8; i++) half[i] = reg[i] ^ varied[8 + i];
        DES_set_key_unchecked((const_DES_cblock *)varied, &schedule);
        DES_ecb_encrypt((const_DES_cblock *)half, (DES_cblock *)half, &schedule, DES_ENCRYPT);
        for (int i = 0; i < 8; i++) result[(left ? 0 : 8) + i] = half[i] ^ varied[8 + i];
    }
    memcpy(key, result, 16);
}

/* The DUKPT PIN key of a KSN (10 bytes): the IPEK from the BDK, a key for each counter bit, the PIN variant. */
static void dukpt_pin_key(const unsigned char *bdk, const unsigned char *ksn, unsigned char *key)
{
    unsigned char base[8], varied[16], reg[8];
    unsigned long counter = (ksn[7] & 0x1Ful) << 16 | ksn[8] << 8 | ksn[9];
    memcpy(base, ksn, 8);
    base[7] &= 0xE0;
    for (int half = 0; half < 2; half++)
    {
        for (int i = 0; i < 16; i++) varied[i] = bdk[i] ^ (half ? key_variant[i] : 0);
        tdes(varied, base, key + 8 * half, 8, 1, 0);
    }
    memcpy(reg, ksn + 2, 8);
    reg[5] &= 0xE0;
    reg[6] = reg[7] = 0;
    for (unsigned long bit = 0x100000; bit; bit >>= 1)
    {
        if (!(counter & bit)) continue;
        reg[5] |= bit >> 16, reg[6] |= bit >> 8, reg[7] |= bit;
        next_key(key, reg);
    }
    key[7] ^= 0xFF, key[15] ^= 0xFF;
}

/* The loaded BDK and the current KSN, the first one plus the blocks made; KEY_ERROR without them. */
static int dukpt(unsigned char *bdk, unsigned char *ksn)
{
    unsigned long counter;
    if (unhex(setting("PPC_STUB_BDK"), bdk, 16) != 16 || unhex(setting("PPC_STUB_KSN"), ksn, 10) != 10) return KEY_ERROR;
    counter = ((ksn[7] & 0x1Ful) << 16 | ksn[8] << 8 | ksn[9]) + state.ksn_used;
    ksn[7] = (ksn[7] & 0xE0) | (counter >> 16 & 0x1F), ksn[8] = counter >> 8, ksn[9] = counter;
    return OK;
}

/* The keys loaded: the master keys (eType 0) by check value, the DUKPT key (1) by its current KSN; -1 both. */
static void key_map(int eType, char *out)
{
    unsigned char master[16], check[8] = { 0 }, bdk[16], ksn[10];
    char text[21];
    if (eType != 1 && unhex(setting("PPC_STUB_MASTERKEY"), master, 16) == 16)
    {
        tdes(master, check, check, 8, 1, 0);
        snprintf(out, TEXT, "master=%s", tohex(check, 3, text));
    }
    if (eType != 0 && dukpt(bdk, ksn) == OK)
    {
        snprintf(out + strlen(out), TEXT - strlen(out), "%sdukpt=%s", *out ? ";" : "", tohex(ksn, 10, text));
    }
}

int PPC_GetKeyMap(char *sKeyMap)
{
    NEED_PORT();
    key_map(-1, sKeyMap);
    return OK;
}

int PPC_KeyMapGet(int eType, int ePurpose, char *sKeyMap)
{
    (void)ePurpose;
    NEED_PORT();
    if (eType != 0 && eType != 1) return INVALID;
    key_map(eType, sKeyMap);
    return OK;
}

int PPC_GetKeyKSN(int bType, int bIndex, char *sKSN)
{
    unsigned char bdk[16], ksn[10];
    (void)bIndex;
    NEED_PORT();
    if (bType != 1) return INVALID;
    if (dukpt(bdk, ksn)) return KEY_ERROR;
    tohex(ksn, 10, sKSN);
    return OK;
}

/* The PIN typed, as a format 0 block for the PAN: under the working key (bMode 0) or DUKPT (bMode 1). */
static int pin_block(int bMode, const char *sEncWKey, const char *sPAN, int bPINMin, int bPINMax, char *sPINBlock, char *sKSN)
{
    const char *keys = setting("PPC_STUB_KEYS");
    char pin[13];
    unsigned char block[8], key[16], bdk[16], ksn[10];
    int length, result;
    if (!keys) return TIMEOUT;
    length = (int)strspn(keys, "0123456789");
    if (length < bPINMin || length > bPINMax || length > 12 || (bMode != 0 && bMode != 1)) return INVALID;
    snprintf(pin, sizeof pin, "%.*s", length, keys);
    if (clear_block(pin, sPAN, block)) return INVALID;
    if ((result = bMode == 0 ? working_key(setting("PPC_STUB_MASTERKEY"), sEncWKey, key) : dukpt(bdk, ksn))) return result;
    if (bMode == 1)
    {
        dukpt_pin_key(bdk, ksn, key);
        tohex(ksn, 10, sKSN);
        state.ksn_used++;
    }
    tdes(key, block, block, 8, 1, 0);
    tohex(block, 8, sPINBlock);
    return OK;
}

int PPC_StartPINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine,
    int bLine1, const char *sMsgLine1, int bLine2, const char *sMsgLine2, int bLine3, const char *sMsgLine3,
    int bLine4, const char *sMsgLine4)
{
    (void)bClear, (void)bAutoEnd, (void)usTimeout, (void)bScreenStyle, (void)bPwdLine;
    (void)bLine1, (void)bLine2, (void)bLine3, (void)bLine4;
    NEED_PORT();
    state.pin_started = 1, state.pin_min = bPINMin, state.pin_max = bPINMax;
    return show("StartPINBlock", "%s / %s / %s / %s", TEXT_OF(sMsgLine1), TEXT_OF(sMsgLine2), TEXT_OF(sMsgLine3), TEXT_OF(sMsgLine4));
}

int PPC_GetPINBlock(int bMode, int bIndex, int bKeyOpt, const char *sEncWKey, int bFormat, int bPAD, int bCN,
    const char *sPAN, int bTimeMsg, int bScreenStyle, int bLine1, const char *sMsgLine1, int bLine2,
    const char *sMsgLine2, char *sPINBlock, char *sKSN)
{
    (void)bIndex, (void)bKeyOpt, (void)bFormat, (void)bPAD, (void)bCN, (void)bTimeMsg, (void)bScreenStyle, (void)bLine1, (void)bLine2;
    NEED_PORT();
    if (!state.pin_started) return SEQUENCE;
    state.pin_started = 0;
    show("GetPINBlock", "%s / %s", TEXT_OF(sMsgLine1), TEXT_OF(sMsgLine2));
    return pin_block(bMode, sEncWKey, sPAN, state.pin_min, state.pin_max, sPINBlock, sKSN);
}

int PPC_ClearPINBlock(void)
{
    NEED_PORT();
    state.pin_started = 0;
    return OK;
}

int PPC_StopPINBlock(void)
{
    NEED_PORT();
    if (!state.pin_started) return SEQUENCE;
    state.pin_started = 0;
    return OK;
}

int PPC_CapturePINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine,
    int bLine1, const char *sMsgLine1, int bLine2, const char *sMsgLine2, int bLine3, const char *sMsgLine3,
    int bLine4, const char *sMsgLine4, int bMode, int bIndex, int bKeyOpt, const char *sEncWKey, int bFormat,
    int bPAD, int bCN, const char *sPAN, int bTimeMsg, int bScreenStyleA, int bLine1A, const char *sMsgLine1A,
    int bLine2A, const char *sMsgLine2A, char *sPINBlock, char *sKSN)
{
    int result = PPC_StartPINBlock(bPINMin, bPINMax, bClear, bAutoEnd, usTimeout, bScreenStyle, bPwdLine,
        bLine1, sMsgLine1, bLine2, sMsgLine2, bLine3, sMsgLine3, bLine4, sMsgLine4);
    return result ? result : PPC_GetPINBlock(bMode, bIndex, bKeyOpt, sEncWKey, bFormat, bPAD, bCN, sPAN, bTimeMsg,
        bScreenStyleA, bLine1A, sMsgLine1A, bLine2A, sMsgLine2A, sPINBlock, sKSN);
}

int PPC_EMVGetPIN(int bMode, int bKeyIndex, const char *sEncWKey, const char *sPAN, int bPINMin, int bPINMax,
    const char *sMsgLine1, const char *sMsgLine2, char *sPINBlock, char *sKSN)
{
    (void)bKeyIndex;
    NEED_PORT();
    show("EMVGetPIN", "%s / %s", TEXT_OF(sMsgLine1), TEXT_OF(sMsgLine2));
    return pin_block(bMode, sEncWKey, sPAN, bPINMin, bPINMax, sPINBlock, sKSN);
}

/* Data (hex, dwDataLen bytes, a multiple of 8) under the working key, ECB (bEncMode 0) or CBC (1). */
int PPC_EncryptData(int bKeyType, int bIndex, const char *sEncWKey, int bEncMode, unsigned int dwDataLen,
    const char *sData, char *sEncData)
{
    unsigned char key[16], data[2040];
    int length = unhex(sData, data, sizeof data), result;
    (void)bIndex;
    NEED_PORT();
    if (bKeyType != 0 || (bEncMode != 0 && bEncMode != 1) || length <= 0 || length % 8 || (unsigned)length != dwDataLen) return INVALID;
    if ((result = working_key(setting("PPC_STUB_MASTERKEY"), sEncWKey, key))) return result;
    tdes(key, data, data, length, 1, bEncMode);
    tohex(data, length, sEncData);
    return OK;
}

int PPC_EMVEncryptBuffer(int bKeyType, int bIndex, const char *sEncWKey, const char *sData, char *sEncData)
{
    return PPC_EncryptData(bKeyType, bIndex, sEncWKey, 0, strlen(TEXT_OF(sData)) / 2, sData, sEncData);
}

int PPC_CARD_Tracks_Encrypted_Start(int usTimeout, int bCardOption, int bAlgorithm, int bMode, int bPAD, int bIndex,
    int bKeyOpt, const char *sEncWKey)
{
    int result;
    (void)usTimeout, (void)bCardOption, (void)bAlgorithm, (void)bMode, (void)bPAD, (void)bIndex, (void)bKeyOpt;
    NEED_PORT();
    if ((result = working_key(setting("PPC_STUB_MASTERKEY"), sEncWKey, state.tracks_key))) return result;
    return armed_start(&state.tracks_armed);
}

/* A track's ASCII, zero padded to a multiple of 8 bytes, encrypted (ECB) with the key from Start. */
static void encrypt_track(const char *track, char *out)
{
    unsigned char data[504] = { 0 };
    int length = snprintf((char *)data, sizeof data, "%s", TEXT_OF(track));
    length = (length < (int)sizeof data ? length + 7 : (int)sizeof data) / 8 * 8;
    tdes(state.tracks_key, data, data, length, 1, 0);
    tohex(data, length, out);
}

int PPC_CARD_Tracks_Encrypted_Get(char *sTrack1, char *sTrack2, char *sTrack3, char *sKSN)
{
    (void)sKSN;
    NEED_PORT();
    if (!state.tracks_armed) return SEQUENCE;
    if (!card()) return TIMEOUT;
    encrypt_track(setting("PPC_STUB_TRACK1"), sTrack1);
    encrypt_track(setting("PPC_STUB_TRACK2"), sTrack2);
    encrypt_track(setting("PPC_STUB_TRACK3"), sTrack3);
    return OK;
}

int PPC_CARD_Tracks_Encrypted_Stop(void) { return armed_stop(&state.tracks_armed); }

/* The byte length of hex text, -1 when it is not hex. */
static int hex_length(const char *hex)
{
    unsigned char bytes[TEXT / 2];
    return unhex(hex, bytes, sizeof bytes);
}

int PPC_OWNER_ModeEnable(int usIdx, int usModLen, const char *bpMod, int usExpLen, const char *bpExp)
{
    (void)usIdx;
    NEED_PORT();
    if (usModLen <= 0 || usExpLen <= 0 || hex_length(bpMod) != usModLen || hex_length(bpExp) != usExpLen) return INVALID;
    state.owner_step = 1;
    return OK;
}

int PPC_OWNER_ChallengeGet(char *sChallenge)
{
    unsigned char challenge[8];
    NEED_PORT();
    if (state.owner_step < 1 || RAND_bytes(challenge, sizeof challenge) != 1) return SEQUENCE;
    tohex(challenge, sizeof challenge, sChallenge);
    state.owner_step = 2;
    return OK;
}

int PPC_OWNER_Activate(int usCertLen, const char *bpCert)
{
    NEED_PORT();
    if (state.owner_step != 2) return SEQUENCE;
    if (usCertLen <= 0 || hex_length(bpCert) != usCertLen) return INVALID;
    state.owner = 1, state.owner_step = 0;
    return OK;
}

/* Test decryption: undoes a PIN block made under the working key (bMode 0). */
int PPC_Decrypt_PINBlock_ANSI0(const char *sPAN, const char *sPINBlock, const char *sEncWorkingKey, const char *sMasterKey, char *sPIN)
{
    unsigned char key[16], block[8];
    int result = working_key(sMasterKey, sEncWorkingKey, key);
    if (result) return result;
    if (unhex(sPINBlock, block, 8) != 8) return INVALID;
    tdes(key, block, block, 8, 0, 0);
    return read_pin(block, sPAN, sPIN);
}

/* Test decryption: undoes a DUKPT PIN block (bMode 1) from its KSN and the BDK. */
int PPC_Decrypt_PINBlock_DUKPT(const char *sPAN, const char *sPINBlock, int bKeyType, const char *sKSN, const char *sBDK, char *sPIN)
{
    unsigned char key[16], block[8], bdk[16], ksn[10];
    if (bKeyType != 0 || unhex(sBDK, bdk, 16) != 16 || unhex(sKSN, ksn, 10) != 10 || unhex(sPINBlock, block, 8) != 8) return INVALID;
    dukpt_pin_key(bdk, ksn, key);
    tdes(key, block, block, 8, 0, 0);
    return read_pin(block, sPAN, sPIN);
}

/* Test decryption: undoes CARD_Tracks_Encrypted, ECB (bMode 0) or CBC (1), and strips the padding. */
int PPC_Decrypt_MSR_ANSI0(int bMode, const char *sEncWorkingKey, const char *sMasterKey, const char *sTrack1,
    const char *sTrack2, const char *sTrack3, char *sTrack1Out, char *sTrack2Out, char *sTrack3Out)
{
    const char *tracks[] = { sTrack1, sTrack2, sTrack3 };
    char *outs[] = { sTrack1Out, sTrack2Out, sTrack3Out };
    unsigned char key[16], data[3][TEXT / 2 + 1];
    int lengths[3], result = working_key(sMasterKey, sEncWorkingKey, key);
    if (result) return result;
    for (int i = 0; i < 3; i++)
    {
        lengths[i] = tracks[i] ? unhex(tracks[i], data[i], TEXT / 2 - 1) : 0;
        if (lengths[i] < 0 || lengths[i] % 8 || (bMode != 0 && bMode != 1)) return INVALID;
    }
    for (int i = 0; i < 3; i++)
    {
        tdes(key, data[i], data[i], lengths[i], 0, bMode);
        data[i][lengths[i]] = 0;
        put(outs[i], (char *)data[i]);
    }
    return OK;
}
