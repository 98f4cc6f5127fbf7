/*
 * Exposes the pinpad's native library as methods that return JSON text. Each wrapper passes its
 * arguments unchanged to the import declared just above it and lets the library fill out-ints or
 * fixed-capacity StringBuilder buffers. It then hands the result code and the named outputs to
 * Result, which builds one dictionary and serializes it. The class has no instance fields, so
 * calls that come as Start, Get and Stop steps share nothing here, and any order the library
 * expects is the caller's to keep. IMG_Display is the only wrapper that checks an argument before
 * calling into the library.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;

namespace Cyvinix.PPC.Json.API
{
    /// <summary>
    /// The device layer: one method per pinpad function, each calling the entry of the same name in
    /// the pinpad maker's native library (PPC) and returning its result code and outputs as JSON,
    /// {"dwResult":N,...}. Text outputs come back through buffers of TextSize bytes.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Capacity of every text output buffer below. The marshaler hands the native side a buffer
        /// of this size and copies its text back after the call, so one output field must fit in
        /// it. Calls with several outputs get one buffer each, for example four in
        /// CARD_Tracks_Encrypted_Get.
        /// </summary>
        const int TextSize = 4096;

        /// <summary>
        /// The names of the public methods, which Interface pairs with the Ppc_Json_ classes.
        /// </summary>
        public string[] FunctionList => typeof(Functions)
            .GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(method => !method.IsSpecialName)
            .Select(method => method.Name)
            .ToArray();

        /// <summary>
        /// Writes dwResult and the outputs, given as name and value pairs, as one JSON object.
        /// </summary>
        static string Result(int dwResult, params object[] outputs)
        {
            // dwResult goes in first, so every object carries the result code even when there are
            // no outputs, as in Result(5) giving {"dwResult":5}. An output also named "dwResult"
            // would make Add throw.
            Dictionary<string, object> result = new Dictionary<string, object> { { "dwResult", dwResult } };
            // Outputs are read as name and value pairs, stepping two at a time. An odd count makes
            // the last outputs[i + 1] fall outside the array and throw, and a name given twice
            // makes Add throw.
            for (int i = 0; i < outputs.Length; i += 2)
            {
                // A StringBuilder is turned into its text here, after the native call has returned
                // and filled it, so the JSON holds a string and not the builder. Ints and other
                // values go in as they are, so Result(0, "bByte", 6) yields dwResult 0 and bByte
                // 6.
                result.Add((string)outputs[i], outputs[i + 1] is StringBuilder text ? text.ToString() : outputs[i + 1]);
            }
            // Each call makes its own serializer, so Result keeps nothing between calls.
            return new JavaScriptSerializer().Serialize(result);
        }

        /// <summary>
        /// pbPort is the only output, and its key matches the input name taken by OpenSerial and
        /// TookCandle.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_FindPort(int bType, StringBuilder pbPort);
        public string FindPort(int bType)
        {
            StringBuilder pbPort = new StringBuilder(TextSize);
            // Arguments are evaluated left to right, so PPC_FindPort runs and fills pbPort before
            // Result reads it. The builder itself is passed, not a copy of its text.
            return Result(PPC_FindPort(bType, pbPort), "pbPort", pbPort);
        }

        /// <summary>
        /// Strings go to the library under the import's default character set with no check here,
        /// so a null pbPort reaches the library as a null pointer.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_OpenSerial(string pbPort);
        public string OpenSerial(string pbPort) => Result(PPC_OpenSerial(pbPort));

        [DllImport("PPC")] static extern int PPC_CloseSerial();
        public string CloseSerial() => Result(PPC_CloseSerial());

        [DllImport("PPC")] static extern int PPC_PurgeSerial();
        public string PurgeSerial() => Result(PPC_PurgeSerial());

        /// <summary>
        /// bByte is written by the library through the out parameter, and ulToutMs goes through
        /// unchanged.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_GetByteSerial(int ulToutMs, out int bByte);
        public string GetByteSerial(int ulToutMs)
        {
            int bByte;
            // The call is stored in dwResult first, so bByte is read only after the library has
            // written it. The other out-int wrappers below follow the same shape.
            int dwResult = PPC_GetByteSerial(ulToutMs, out bByte);
            return Result(dwResult, "bByte", bByte);
        }

        [DllImport("PPC")] static extern int PPC_AliveTest();
        public string AliveTest() => Result(PPC_AliveTest());

        /// <summary>
        /// This import's name starts with PP_ rather than PPC_, so the entry point is taken exactly
        /// as declared here. The public name drops the prefix like the rest, and it is the name
        /// FunctionList reports.
        /// </summary>
        [DllImport("PPC")] static extern int PP_TookCandle(string pbPort);
        public string TookCandle(string pbPort) => Result(PP_TookCandle(pbPort));

        [DllImport("PPC")] static extern int PP_PutCandle();
        public string PutCandle() => Result(PP_PutCandle());

        [DllImport("PPC")] static extern int PPC_SelStdPerfMode(int bMode);
        public string SelStdPerfMode(int bMode) => Result(PPC_SelStdPerfMode(bMode));

        /// <summary>
        /// Returns bMode as a number. SelStdPerfMode above takes a bMode as input.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_OperationMode_Get(out int bMode);
        public string OperationMode_Get()
        {
            int bMode;
            int dwResult = PPC_OperationMode_Get(out bMode);
            return Result(dwResult, "bMode", bMode);
        }

        /// <summary>
        /// sStatus comes back as whatever text the library wrote, up to the TextSize buffer.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SYS_StatusGet(StringBuilder sStatus);
        public string SYS_StatusGet()
        {
            StringBuilder sStatus = new StringBuilder(TextSize);
            return Result(PPC_SYS_StatusGet(sStatus), "sStatus", sStatus);
        }

        /// <summary>
        /// All five inputs, including the message text, go to the library unchanged, and only
        /// dwResult comes back.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_LockDown(int bBackLight, int bLed, int bBeepType, int dwLockTimeout, string sMessage);
        public string LockDown(int bBackLight, int bLed, int bBeepType, int dwLockTimeout, string sMessage) => Result(PPC_LockDown(bBackLight, bLed, bBeepType, dwLockTimeout, sMessage));

        [DllImport("PPC")] static extern int PPC_PowerReset();
        public string PowerReset() => Result(PPC_PowerReset());

        /// <summary>
        /// The serial number is returned as text, not as a number.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_GetSerialNumber(StringBuilder sSerialNumber);
        public string GetSerialNumber()
        {
            StringBuilder sSerialNumber = new StringBuilder(TextSize);
            return Result(PPC_GetSerialNumber(sSerialNumber), "sSerialNumber", sSerialNumber);
        }

        [DllImport("PPC")] static extern int PPC_GetFWInfo(StringBuilder sFWInfo);
        public string GetFWInfo()
        {
            StringBuilder sFWInfo = new StringBuilder(TextSize);
            return Result(PPC_GetFWInfo(sFWInfo), "sFWInfo", sFWInfo);
        }

        /// <summary>
        /// GetFWInfo, GetFWInfoEx and FWInfoGet all report under the key sFWInfo, so a JSON reader
        /// can tell them apart only by which method was called.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_GetFWInfoEx(StringBuilder sFWInfo);
        public string GetFWInfoEx()
        {
            StringBuilder sFWInfo = new StringBuilder(TextSize);
            return Result(PPC_GetFWInfoEx(sFWInfo), "sFWInfo", sFWInfo);
        }

        /// <summary>
        /// eModule is passed as a plain int. No enum is declared here.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_FWInfoGet(int eModule, StringBuilder sFWInfo);
        public string FWInfoGet(int eModule)
        {
            StringBuilder sFWInfo = new StringBuilder(TextSize);
            return Result(PPC_FWInfoGet(eModule, sFWInfo), "sFWInfo", sFWInfo);
        }

        [DllImport("PPC")] static extern int PPC_GetRTC(StringBuilder sRTC);
        public string GetRTC()
        {
            StringBuilder sRTC = new StringBuilder(TextSize);
            return Result(PPC_GetRTC(sRTC), "sRTC", sRTC);
        }

        /// <summary>
        /// RTCGet and GetRTC both answer under the key sRTC. RTCGet also passes eRTC.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_RTCGet(int eRTC, StringBuilder sRTC);
        public string RTCGet(int eRTC)
        {
            StringBuilder sRTC = new StringBuilder(TextSize);
            return Result(PPC_RTCGet(eRTC, sRTC), "sRTC", sRTC);
        }

        /// <summary>
        /// bKey comes back as a number through the out parameter, after the call has returned.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_RequestKBDEntry(int bTimeout, out int bKey);
        public string RequestKBDEntry(int bTimeout)
        {
            int bKey;
            int dwResult = PPC_RequestKBDEntry(bTimeout, out bKey);
            return Result(dwResult, "bKey", bKey);
        }

        /// <summary>
        /// All nine item strings are always sent, whatever bNumItems says. Items left null reach
        /// the library as null pointers, and bNumItems is not compared with how many are set.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_IntelligentMenuGen(string sTitle, int bNumItems, int bUseNumKeys, string sItem1, string sItem2, string sItem3, string sItem4, string sItem5, string sItem6, string sItem7, string sItem8, string sItem9, out int bSelection);
        public string IntelligentMenuGen(string sTitle, int bNumItems, int bUseNumKeys, string sItem1, string sItem2, string sItem3, string sItem4, string sItem5, string sItem6, string sItem7, string sItem8, string sItem9)
        {
            int bSelection;
            // dwResult is stored before Result runs, so bSelection is read only after the library
            // has written it.
            int dwResult = PPC_IntelligentMenuGen(sTitle, bNumItems, bUseNumKeys, sItem1, sItem2, sItem3, sItem4, sItem5, sItem6, sItem7, sItem8, sItem9, out bSelection);
            return Result(dwResult, "bSelection", bSelection);
        }

        /// <summary>
        /// Both values are passed as ints, so nothing here narrows or range-checks them.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_Sound(int usFrequency, int usDuration);
        public string Sound(int usFrequency, int usDuration) => Result(PPC_Sound(usFrequency, usDuration));

        [DllImport("PPC")] static extern int PPC_ClearDisplay();
        public string ClearDisplay() => Result(PPC_ClearDisplay());

        [DllImport("PPC")] static extern int PPC_LCD_Clear();
        public string LCD_Clear() => Result(PPC_LCD_Clear());

        /// <summary>
        /// Position, font size and text go through unchanged, and only dwResult comes back.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_LCD_DisplayString(int usXStart, int usYStart, int bFontSize, string szString);
        public string LCD_DisplayString(int usXStart, int usYStart, int bFontSize, string szString) => Result(PPC_LCD_DisplayString(usXStart, usYStart, bFontSize, szString));

        [DllImport("PPC")] static extern int PPC_SetIdlePrompt(string sPrompt1, string sPrompt2);
        public string SetIdlePrompt(string sPrompt1, string sPrompt2) => Result(PPC_SetIdlePrompt(sPrompt1, sPrompt2));

        [DllImport("PPC")] static extern int PPC_SetProcessPrompt(string sPrompt);
        public string SetProcessPrompt(string sPrompt) => Result(PPC_SetProcessPrompt(sPrompt));

        [DllImport("PPC")] static extern int PPC_DisplayString(int bLine, string sString);
        public string DisplayString(int bLine, string sString) => Result(PPC_DisplayString(bLine, sString));

        /// <summary>
        /// usTimeout and four line strings are passed as given. Null lines reach the library as
        /// null pointers.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_DisplayString_4Lines(int usTimeout, string sStringLine1, string sStringLine2, string sStringLine3, string sStringLine4);
        public string DisplayString_4Lines(int usTimeout, string sStringLine1, string sStringLine2, string sStringLine3, string sStringLine4) => Result(PPC_DisplayString_4Lines(usTimeout, sStringLine1, sStringLine2, sStringLine3, sStringLine4));

        [DllImport("PPC")] static extern int PPC_DisplayFormattedText(int ClearScreen, int bLine, int bColumn, string FormattedText);
        public string DisplayFormattedText(int ClearScreen, int bLine, int bColumn, string FormattedText) => Result(PPC_DisplayFormattedText(ClearScreen, bLine, bColumn, FormattedText));

        /// <summary>
        /// Always sends eight item strings, with the count given separately in bNumItems.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_DisplayRotating(int bNumItems, string sItem1, string sItem2, string sItem3, string sItem4, string sItem5, string sItem6, string sItem7, string sItem8);
        public string DisplayRotating(int bNumItems, string sItem1, string sItem2, string sItem3, string sItem4, string sItem5, string sItem6, string sItem7, string sItem8) => Result(PPC_DisplayRotating(bNumItems, sItem1, sItem2, sItem3, sItem4, sItem5, sItem6, sItem7, sItem8));

        [DllImport("PPC")] static extern int PPC_TransactionCompleted();
        public string TransactionCompleted() => Result(PPC_TransactionCompleted());

        [DllImport("PPC")] static extern int PPC_LCDBacklight(int bOnOff);
        public string LCDBacklight(int bOnOff) => Result(PPC_LCDBacklight(bOnOff));

        /// <summary>
        /// The byte array is marshaled as a pointer to its data. For example, a 128-byte image with
        /// usImageSize 200 returns {"dwResult":3} without reaching the library. A null image with
        /// usImageSize 0 passes the comparison and is handed on as null.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_IMG_Display(int usXStart, int usYStart, int usImageWidth, byte[] pabImage, int usImageSize);
        /// <summary>
        /// The library reads usImageSize bytes from the image, so a size other than the image's
        /// length is refused as an invalid parameter (3) before it is called.
        /// </summary>
        public string IMG_Display(int usXStart, int usYStart, int usImageWidth, byte[] pabImage, int usImageSize) =>
            (pabImage?.Length ?? 0) != usImageSize ? Result(3) : Result(PPC_IMG_Display(usXStart, usYStart, usImageWidth, pabImage, usImageSize));

        [DllImport("PPC")] static extern int PPC_SetLED(int bOnOff);
        public string SetLED(int bOnOff) => Result(PPC_SetLED(bOnOff));

        /// <summary>
        /// SetLED_Opt adds bLED to choose which LED, while SetLED above takes only bOnOff.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SetLED_Opt(int bLED, int bOnOff);
        public string SetLED_Opt(int bLED, int bOnOff) => Result(PPC_SetLED_Opt(bLED, bOnOff));

        [DllImport("PPC")] static extern int PPC_DisplaySwipeCard();
        public string DisplaySwipeCard() => Result(PPC_DisplaySwipeCard());

        /// <summary>
        /// bTracks is passed as an int, and only the result code is returned.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_ActivateCardReader(int bTracks);
        public string ActivateCardReader(int bTracks) => Result(PPC_ActivateCardReader(bTracks));

        [DllImport("PPC")] static extern int PPC_IgnoreCardSwipe();
        public string IgnoreCardSwipe() => Result(PPC_IgnoreCardSwipe());

        /// <summary>
        /// Takes the same bTimeout as ReadMagCard_Start and returns the same three track keys as
        /// ReadMagCard_Get, so both paths produce JSON of the same shape.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_ReadMagCard(int bTimeout, StringBuilder sTrack1, StringBuilder sTrack2, StringBuilder sTrack3);
        public string ReadMagCard(int bTimeout)
        {
            StringBuilder sTrack1 = new StringBuilder(TextSize);
            StringBuilder sTrack2 = new StringBuilder(TextSize);
            StringBuilder sTrack3 = new StringBuilder(TextSize);
            // Each of the three builders is paired with its key. Result reads them only after the
            // library call has returned.
            return Result(PPC_ReadMagCard(bTimeout, sTrack1, sTrack2, sTrack3), "sTrack1", sTrack1, "sTrack2", sTrack2, "sTrack3", sTrack3);
        }

        /// <summary>
        /// ReadMagCard_Start, ReadMagCard_Get and ReadMagCard_Stop share no state in this class, so
        /// each call is independent here.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_ReadMagCard_Start(int bTimeout);
        public string ReadMagCard_Start(int bTimeout) => Result(PPC_ReadMagCard_Start(bTimeout));

        [DllImport("PPC")] static extern int PPC_ReadMagCard_Get(StringBuilder sTrack1, StringBuilder sTrack2, StringBuilder sTrack3);
        public string ReadMagCard_Get()
        {
            StringBuilder sTrack1 = new StringBuilder(TextSize);
            StringBuilder sTrack2 = new StringBuilder(TextSize);
            StringBuilder sTrack3 = new StringBuilder(TextSize);
            return Result(PPC_ReadMagCard_Get(sTrack1, sTrack2, sTrack3), "sTrack1", sTrack1, "sTrack2", sTrack2, "sTrack3", sTrack3);
        }

        [DllImport("PPC")] static extern int PPC_ReadMagCard_Stop();
        public string ReadMagCard_Stop() => Result(PPC_ReadMagCard_Stop());

        /// <summary>
        /// The MSC_Read calls mirror the ReadMagCard_ calls, with the timeout named ulTimeoutms.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MSC_Read_Start(int ulTimeoutms);
        public string MSC_Read_Start(int ulTimeoutms) => Result(PPC_MSC_Read_Start(ulTimeoutms));

        [DllImport("PPC")] static extern int PPC_MSC_Read_Get(StringBuilder sTrack1, StringBuilder sTrack2, StringBuilder sTrack3);
        public string MSC_Read_Get()
        {
            StringBuilder sTrack1 = new StringBuilder(TextSize);
            StringBuilder sTrack2 = new StringBuilder(TextSize);
            StringBuilder sTrack3 = new StringBuilder(TextSize);
            // Uses the same sTrack1, sTrack2 and sTrack3 keys as ReadMagCard_Get.
            return Result(PPC_MSC_Read_Get(sTrack1, sTrack2, sTrack3), "sTrack1", sTrack1, "sTrack2", sTrack2, "sTrack3", sTrack3);
        }

        [DllImport("PPC")] static extern int PPC_MSC_Read_Stop();
        public string MSC_Read_Stop() => Result(PPC_MSC_Read_Stop());

        [DllImport("PPC")] static extern int PPC_CheckSMC(int bReader);
        public string CheckSMC(int bReader) => Result(PPC_CheckSMC(bReader));

        /// <summary>
        /// bReader is passed unchanged, and the reset answer comes back as text under sATR.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_ResetSMC(int bReader, StringBuilder sATR);
        public string ResetSMC(int bReader)
        {
            StringBuilder sATR = new StringBuilder(TextSize);
            return Result(PPC_ResetSMC(bReader, sATR), "sATR", sATR);
        }

        /// <summary>
        /// The command goes in as text and the response comes back as text. Both pass through
        /// unchanged apart from marshaling.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SendSMCDataCmd(int bReader, string sCmd, StringBuilder sResponse);
        public string SendSMCDataCmd(int bReader, string sCmd)
        {
            StringBuilder sResponse = new StringBuilder(TextSize);
            return Result(PPC_SendSMCDataCmd(bReader, sCmd, sResponse), "sResponse", sResponse);
        }

        [DllImport("PPC")] static extern int PPC_InitSMC(int bReader);
        public string InitSMC(int bReader) => Result(PPC_InitSMC(bReader));

        /// <summary>
        /// Only two track buffers are passed, so this JSON has no sTrack3 key, unlike the
        /// magnetic-card reads.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SMC_ReadTracks(int bReader, string sMsgInsert, string sMsgProcessing, StringBuilder sTrack1, StringBuilder sTrack2);
        public string SMC_ReadTracks(int bReader, string sMsgInsert, string sMsgProcessing)
        {
            StringBuilder sTrack1 = new StringBuilder(TextSize);
            StringBuilder sTrack2 = new StringBuilder(TextSize);
            return Result(PPC_SMC_ReadTracks(bReader, sMsgInsert, sMsgProcessing, sTrack1, sTrack2), "sTrack1", sTrack1, "sTrack2", sTrack2);
        }

        /// <summary>
        /// szTags and szAID go in as text, and the tag data comes back in one TextSize buffer.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SMC_EMV_TagsGet(int bReader, string szTags, string szAID, StringBuilder szTagsData);
        public string SMC_EMV_TagsGet(int bReader, string szTags, string szAID)
        {
            StringBuilder szTagsData = new StringBuilder(TextSize);
            return Result(PPC_SMC_EMV_TagsGet(bReader, szTags, szAID, szTagsData), "szTagsData", szTagsData);
        }

        /// <summary>
        /// The AID list is returned as a single text value, not split into an array.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_SMC_EMV_AIDGet(int bReader, StringBuilder szAIDList);
        public string SMC_EMV_AIDGet(int bReader)
        {
            StringBuilder szAIDList = new StringBuilder(TextSize);
            return Result(PPC_SMC_EMV_AIDGet(bReader, szAIDList), "szAIDList", szAIDList);
        }

        /// <summary>
        /// The szSerialNumber text returned here has the same name as the input MF_Authenticate
        /// takes, so the caller can send it back unchanged.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MF_Activate(StringBuilder szSerialNumber);
        public string MF_Activate()
        {
            StringBuilder szSerialNumber = new StringBuilder(TextSize);
            return Result(PPC_MF_Activate(szSerialNumber), "szSerialNumber", szSerialNumber);
        }

        [DllImport("PPC")] static extern int PPC_MF_Authenticate(int usBlockAddress, int cType, string szKey, string szSerialNumber);
        public string MF_Authenticate(int usBlockAddress, int cType, string szKey, string szSerialNumber) => Result(PPC_MF_Authenticate(usBlockAddress, cType, szKey, szSerialNumber));

        /// <summary>
        /// dwDataLen goes to the library as given, while the buffer it writes into is always
        /// TextSize, whatever dwDataLen asks for.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MF_DataRead(int usBlockAddress, int bBlockByte, int dwDataLen, StringBuilder szData);
        public string MF_DataRead(int usBlockAddress, int bBlockByte, int dwDataLen)
        {
            StringBuilder szData = new StringBuilder(TextSize);
            return Result(PPC_MF_DataRead(usBlockAddress, bBlockByte, dwDataLen, szData), "szData", szData);
        }

        /// <summary>
        /// dwDataLen is passed alongside szData and is not compared with the string's length here.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MF_DataWrite(int usBlockAddress, int bBlockByte, int dwDataLen, string szData);
        public string MF_DataWrite(int usBlockAddress, int bBlockByte, int dwDataLen, string szData) => Result(PPC_MF_DataWrite(usBlockAddress, bBlockByte, dwDataLen, szData));

        /// <summary>
        /// cOperation is declared as a string, so the library receives a pointer to text, unlike
        /// the char parameters of the BT_ methods.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MF_ValueCommand(int usBlockOrigin, int usBlockDestination, string cOperation, int iValue);
        public string MF_ValueCommand(int usBlockOrigin, int usBlockDestination, string cOperation, int iValue) => Result(PPC_MF_ValueCommand(usBlockOrigin, usBlockDestination, cOperation, iValue));

        /// <summary>
        /// Mixes outputs: two text buffers and one out int.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_MF_BlockConfigGet(int usBlockAddress, StringBuilder szKeyA, StringBuilder szKeyB, out int bConfiFlags);
        public string MF_BlockConfigGet(int usBlockAddress)
        {
            StringBuilder szKeyA = new StringBuilder(TextSize);
            StringBuilder szKeyB = new StringBuilder(TextSize);
            int bConfiFlags;
            int dwResult = PPC_MF_BlockConfigGet(usBlockAddress, szKeyA, szKeyB, out bConfiFlags);
            // Result turns the two builders into text and passes bConfiFlags as a number, in the
            // order the pairs are listed.
            return Result(dwResult, "szKeyA", szKeyA, "szKeyB", szKeyB, "bConfiFlags", bConfiFlags);
        }

        [DllImport("PPC")] static extern int PPC_MF_BlockConfigSet(int usBlockAddress, string szKeyA, string szKeyB, int bConfiFlags);
        public string MF_BlockConfigSet(int usBlockAddress, string szKeyA, string szKeyB, int bConfiFlags) => Result(PPC_MF_BlockConfigSet(usBlockAddress, szKeyA, szKeyB, bConfiFlags));

        [DllImport("PPC")] static extern int PPC_MF_KeyChange(int usBlockAddress, string szKeyA, string szKeyB);
        public string MF_KeyChange(int usBlockAddress, string szKeyA, string szKeyB) => Result(PPC_MF_KeyChange(usBlockAddress, szKeyA, szKeyB));

        /// <summary>
        /// cSourceInfo and cTypeInfo are single chars rather than ints, so a caller must supply
        /// characters.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_BT_InformationGet(char cSourceInfo, char cTypeInfo, StringBuilder bpValue);
        public string BT_InformationGet(char cSourceInfo, char cTypeInfo)
        {
            StringBuilder bpValue = new StringBuilder(TextSize);
            return Result(PPC_BT_InformationGet(cSourceInfo, cTypeInfo, bpValue), "bpValue", bpValue);
        }

        [DllImport("PPC")] static extern int PPC_BT_InformationSet(char cSourceInfo, char cTypeInfo, string bpValue);
        public string BT_InformationSet(char cSourceInfo, char cTypeInfo, string bpValue) => Result(PPC_BT_InformationSet(cSourceInfo, cTypeInfo, bpValue));

        [DllImport("PPC")] static extern int PPC_BT_PairListManagement(char cTypeInfo, StringBuilder sPairList);
        /// <summary>
        /// The pair list comes back as one text value under sPairList.
        /// </summary>
        public string BT_PairListManagement(char cTypeInfo)
        {
            StringBuilder sPairList = new StringBuilder(TextSize);
            return Result(PPC_BT_PairListManagement(cTypeInfo, sPairList), "sPairList", sPairList);
        }

        /// <summary>
        /// cConfig is a single char, passed as it is.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_InterfaceConfig(char cConfig);
        public string InterfaceConfig(char cConfig) => Result(PPC_InterfaceConfig(cConfig));

        /// <summary>
        /// The dwResult argument is the code to describe. The JSON's own dwResult is the result of
        /// this lookup, so 0 there says the message was fetched even when the code passed in was an
        /// error.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_Error_Message_Debug(int dwResult, StringBuilder sMessage);
        public string Error_Message_Debug(int dwResult)
        {
            StringBuilder sMessage = new StringBuilder(TextSize);
            return Result(PPC_Error_Message_Debug(dwResult, sMessage), "sMessage", sMessage);
        }

        [DllImport("PPC")] static extern int PPC_GetKeyMap(StringBuilder sKeyMap);
        public string GetKeyMap()
        {
            StringBuilder sKeyMap = new StringBuilder(TextSize);
            return Result(PPC_GetKeyMap(sKeyMap), "sKeyMap", sKeyMap);
        }

        /// <summary>
        /// eType and ePurpose are plain ints, and the key map text comes back under the same key as
        /// GetKeyMap.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_KeyMapGet(int eType, int ePurpose, StringBuilder sKeyMap);
        public string KeyMapGet(int eType, int ePurpose)
        {
            StringBuilder sKeyMap = new StringBuilder(TextSize);
            return Result(PPC_KeyMapGet(eType, ePurpose, sKeyMap), "sKeyMap", sKeyMap);
        }

        /// <summary>
        /// bType and bIndex select the key, and the answer comes back as text under sKSN.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_GetKeyKSN(int bType, int bIndex, StringBuilder sKSN);
        public string GetKeyKSN(int bType, int bIndex)
        {
            StringBuilder sKSN = new StringBuilder(TextSize);
            return Result(PPC_GetKeyKSN(bType, bIndex, sKSN), "sKSN", sKSN);
        }

        /// <summary>
        /// The inputs are StartPINBlock's fifteen followed by GetPINBlock's fourteen. The screen
        /// fields of the second set carry an A suffix because the first set already uses those
        /// names.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_CapturePINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2, int bLine3, string sMsgLine3, int bLine4, string sMsgLine4, int bMode, int bIndex, int bKeyOpt, string sEncWKey, int bFormat, int bPAD, int bCN, string sPAN, int bTimeMsg, int bScreenStyleA, int bLine1A, string sMsgLine1A, int bLine2A, string sMsgLine2A, StringBuilder sPINBlock, StringBuilder sKSN);
        public string CapturePINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2, int bLine3, string sMsgLine3, int bLine4, string sMsgLine4, int bMode, int bIndex, int bKeyOpt, string sEncWKey, int bFormat, int bPAD, int bCN, string sPAN, int bTimeMsg, int bScreenStyleA, int bLine1A, string sMsgLine1A, int bLine2A, string sMsgLine2A)
        {
            StringBuilder sPINBlock = new StringBuilder(TextSize);
            StringBuilder sKSN = new StringBuilder(TextSize);
            // Returns the same sPINBlock and sKSN keys as GetPINBlock, so both paths give JSON of
            // the same shape.
            return Result(PPC_CapturePINBlock(bPINMin, bPINMax, bClear, bAutoEnd, usTimeout, bScreenStyle, bPwdLine, bLine1, sMsgLine1, bLine2, sMsgLine2, bLine3, sMsgLine3, bLine4, sMsgLine4, bMode, bIndex, bKeyOpt, sEncWKey, bFormat, bPAD, bCN, sPAN, bTimeMsg, bScreenStyleA, bLine1A, sMsgLine1A, bLine2A, sMsgLine2A, sPINBlock, sKSN), "sPINBlock", sPINBlock, "sKSN", sKSN);
        }

        /// <summary>
        /// Returns only dwResult. The PIN block itself comes from GetPINBlock, which this class
        /// calls separately and without shared state.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_StartPINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2, int bLine3, string sMsgLine3, int bLine4, string sMsgLine4);
        public string StartPINBlock(int bPINMin, int bPINMax, int bClear, int bAutoEnd, int usTimeout, int bScreenStyle, int bPwdLine, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2, int bLine3, string sMsgLine3, int bLine4, string sMsgLine4) => Result(PPC_StartPINBlock(bPINMin, bPINMax, bClear, bAutoEnd, usTimeout, bScreenStyle, bPwdLine, bLine1, sMsgLine1, bLine2, sMsgLine2, bLine3, sMsgLine3, bLine4, sMsgLine4));

        [DllImport("PPC")] static extern int PPC_GetPINBlock(int bMode, int bIndex, int bKeyOpt, string sEncWKey, int bFormat, int bPAD, int bCN, string sPAN, int bTimeMsg, int bScreenStyle, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2, StringBuilder sPINBlock, StringBuilder sKSN);
        public string GetPINBlock(int bMode, int bIndex, int bKeyOpt, string sEncWKey, int bFormat, int bPAD, int bCN, string sPAN, int bTimeMsg, int bScreenStyle, int bLine1, string sMsgLine1, int bLine2, string sMsgLine2)
        {
            StringBuilder sPINBlock = new StringBuilder(TextSize);
            StringBuilder sKSN = new StringBuilder(TextSize);
            return Result(PPC_GetPINBlock(bMode, bIndex, bKeyOpt, sEncWKey, bFormat, bPAD, bCN, sPAN, bTimeMsg, bScreenStyle, bLine1, sMsgLine1, bLine2, sMsgLine2, sPINBlock, sKSN), "sPINBlock", sPINBlock, "sKSN", sKSN);
        }

        [DllImport("PPC")] static extern int PPC_ClearPINBlock();
        /// <summary>
        /// ClearPINBlock and StopPINBlock take no arguments and return only the result code.
        /// </summary>
        public string ClearPINBlock() => Result(PPC_ClearPINBlock());

        [DllImport("PPC")] static extern int PPC_StopPINBlock();
        public string StopPINBlock() => Result(PPC_StopPINBlock());

        [DllImport("PPC")] static extern int PPC_EMVDisplayString(string sString);
        public string EMVDisplayString(string sString) => Result(PPC_EMVDisplayString(sString));

        /// <summary>
        /// eAction and the input value go in, and the library's timestamp text comes back under
        /// szTimeStamp.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EMVTimeStampConfig(int eAction, string szTimeStampValue, StringBuilder szTimeStamp);
        public string EMVTimeStampConfig(int eAction, string szTimeStampValue)
        {
            StringBuilder szTimeStamp = new StringBuilder(TextSize);
            return Result(PPC_EMVTimeStampConfig(eAction, szTimeStampValue, szTimeStamp), "szTimeStamp", szTimeStamp);
        }

        /// <summary>
        /// eNetwork is a byte, the only byte parameter in this class, so callers must fit it in 0
        /// to 255 before the call.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EMV_ModuleInfoGet(byte eNetwork, StringBuilder sModuleInfo);
        public string EMV_ModuleInfoGet(byte eNetwork)
        {
            StringBuilder sModuleInfo = new StringBuilder(TextSize);
            return Result(PPC_EMV_ModuleInfoGet(eNetwork, sModuleInfo), "sModuleInfo", sModuleInfo);
        }

        /// <summary>
        /// Returns the same sPINBlock and sKSN keys as GetPINBlock and CapturePINBlock.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EMVGetPIN(int bMode, int bKeyIndex, string sEncWKey, string sPAN, int bPINMin, int bPINMax, string sMsgLine1, string sMsgLine2, StringBuilder sPINBlock, StringBuilder sKSN);
        public string EMVGetPIN(int bMode, int bKeyIndex, string sEncWKey, string sPAN, int bPINMin, int bPINMax, string sMsgLine1, string sMsgLine2)
        {
            StringBuilder sPINBlock = new StringBuilder(TextSize);
            StringBuilder sKSN = new StringBuilder(TextSize);
            return Result(PPC_EMVGetPIN(bMode, bKeyIndex, sEncWKey, sPAN, bPINMin, bPINMax, sMsgLine1, sMsgLine2, sPINBlock, sKSN), "sPINBlock", sPINBlock, "sKSN", sKSN);
        }

        /// <summary>
        /// RestartGetEMVCard_NB takes exactly the same inputs as this call, and GetEMVCard_NB
        /// returns the result under sOutput.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_StartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp);
        public string StartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp) => Result(PPC_StartGetEMVCard_NB(bTimeout, bNetworkType, bAppType, sIniAmount, sDate, sHour, sTimeStamp));

        [DllImport("PPC")] static extern int PPC_GetEMVCard_NB(StringBuilder sOutput);
        public string GetEMVCard_NB()
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            // The card result comes back as one text value, not parsed into fields here.
            return Result(PPC_GetEMVCard_NB(sOutput), "sOutput", sOutput);
        }

        [DllImport("PPC")] static extern int PPC_RestartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp);
        public string RestartGetEMVCard_NB(int bTimeout, int bNetworkType, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp) => Result(PPC_RestartGetEMVCard_NB(bTimeout, bNetworkType, bAppType, sIniAmount, sDate, sHour, sTimeStamp));

        /// <summary>
        /// Takes the same inputs as StartGetEMVCard_NB, with bNetwork in place of bNetworkType, and
        /// returns the same sOutput key as GetEMVCard_NB.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_GetEMVCard(int bTimeout, int bNetwork, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp, StringBuilder sOutput);
        public string GetEMVCard(int bTimeout, int bNetwork, int bAppType, string sIniAmount, string sDate, string sHour, string sTimeStamp)
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            return Result(PPC_GetEMVCard(bTimeout, bNetwork, bAppType, sIniAmount, sDate, sHour, sTimeStamp, sOutput), "sOutput", sOutput);
        }

        /// <summary>
        /// All seventeen inputs are passed unchanged. Amounts, floor limit and threshold go in as
        /// strings, not numbers.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_CheckEMVCard(int bTimeout, string sFinalAmount, string sCashBackAmount, int bExceptList, int bAlwaysOnline, int bPINReq, int bEncMode, int bIndex, string sEncWK, int bEMVRisk, string sFloorLimit, int bTargetPerc, string sThresValue, int bMaxTargetPerc, string sAcquirerParam, string sInTags, string sOptTags, StringBuilder sOutput);
        public string CheckEMVCard(int bTimeout, string sFinalAmount, string sCashBackAmount, int bExceptList, int bAlwaysOnline, int bPINReq, int bEncMode, int bIndex, string sEncWK, int bEMVRisk, string sFloorLimit, int bTargetPerc, string sThresValue, int bMaxTargetPerc, string sAcquirerParam, string sInTags, string sOptTags)
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            return Result(PPC_CheckEMVCard(bTimeout, sFinalAmount, sCashBackAmount, bExceptList, bAlwaysOnline, bPINReq, bEncMode, bIndex, sEncWK, bEMVRisk, sFloorLimit, bTargetPerc, sThresValue, bMaxTargetPerc, sAcquirerParam, sInTags, sOptTags, sOutput), "sOutput", sOutput);
        }

        /// <summary>
        /// FinishEMVCard reports under sOutput like the other EMV card steps, so their JSON shares
        /// one key.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_FinishEMVCard(int bHostComm, int bGradeIssuer, int bAuthRespCode, string sRecvData, string sInTags, StringBuilder sOutput);
        public string FinishEMVCard(int bHostComm, int bGradeIssuer, int bAuthRespCode, string sRecvData, string sInTags)
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            return Result(PPC_FinishEMVCard(bHostComm, bGradeIssuer, bAuthRespCode, sRecvData, sInTags, sOutput), "sOutput", sOutput);
        }

        [DllImport("PPC")] static extern int PPC_RemoveCard(int bTimeout, string sMessage);
        public string RemoveCard(int bTimeout, string sMessage) => Result(PPC_RemoveCard(bTimeout, sMessage));

        [DllImport("PPC")] static extern int PPC_CancelEMVTask();
        public string CancelEMVTask() => Result(PPC_CancelEMVTask());

        /// <summary>
        /// The ChangeEMVCardPassword Start, Finish and Stop calls share no state in this class.
        /// Start and Finish each return text under sOutput.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_ChangeEMVCardPasswordStart(string sAppAID, string sTagList, StringBuilder sOutput);
        public string ChangeEMVCardPasswordStart(string sAppAID, string sTagList)
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            return Result(PPC_ChangeEMVCardPasswordStart(sAppAID, sTagList, sOutput), "sOutput", sOutput);
        }

        [DllImport("PPC")] static extern int PPC_ChangeEMVCardPasswordFinish(int uiFlags, string sNewEncPIN, string sUnblockMAC, StringBuilder sOutput);
        public string ChangeEMVCardPasswordFinish(int uiFlags, string sNewEncPIN, string sUnblockMAC)
        {
            StringBuilder sOutput = new StringBuilder(TextSize);
            return Result(PPC_ChangeEMVCardPasswordFinish(uiFlags, sNewEncPIN, sUnblockMAC, sOutput), "sOutput", sOutput);
        }

        [DllImport("PPC")] static extern int PPC_ChangeEMVCardPasswordStop();
        public string ChangeEMVCardPasswordStop() => Result(PPC_ChangeEMVCardPasswordStop());

        [DllImport("PPC")] static extern int PPC_SetEMVTableFile(string sPath);
        public string SetEMVTableFile(string sPath) => Result(PPC_SetEMVTableFile(sPath));

        /// <summary>
        /// Five strings go through unchanged, with no length or format check here.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EMVTableLoad_Buffer(string sNetwork, string sTimeStamp, string pabTableDataAID, string pabTableDataPBK, string pabTableDataREV);
        public string EMVTableLoad_Buffer(string sNetwork, string sTimeStamp, string pabTableDataAID, string pabTableDataPBK, string pabTableDataREV) => Result(PPC_EMVTableLoad_Buffer(sNetwork, sTimeStamp, pabTableDataAID, pabTableDataPBK, pabTableDataREV));

        /// <summary>
        /// The encrypted text comes back under sEncData, the same key EncryptData uses.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EMVEncryptBuffer(int bKeyType, int bIndex, string sEncWKey, string sData, StringBuilder sEncData);
        public string EMVEncryptBuffer(int bKeyType, int bIndex, string sEncWKey, string sData)
        {
            StringBuilder sEncData = new StringBuilder(TextSize);
            return Result(PPC_EMVEncryptBuffer(bKeyType, bIndex, sEncWKey, sData, sEncData), "sEncData", sEncData);
        }

        /// <summary>
        /// usModLen and usExpLen are passed separately from the strings. Unlike IMG_Display, they
        /// are not compared with the strings' lengths.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_OWNER_ModeEnable(int usIdx, int usModLen, string bpMod, int usExpLen, string bpExp);
        public string OWNER_ModeEnable(int usIdx, int usModLen, string bpMod, int usExpLen, string bpExp) => Result(PPC_OWNER_ModeEnable(usIdx, usModLen, bpMod, usExpLen, bpExp));

        [DllImport("PPC")] static extern int PPC_OWNER_ChallengeGet(StringBuilder sChallenge);
        public string OWNER_ChallengeGet()
        {
            StringBuilder sChallenge = new StringBuilder(TextSize);
            return Result(PPC_OWNER_ChallengeGet(sChallenge), "sChallenge", sChallenge);
        }

        /// <summary>
        /// usCertLen goes in as given beside bpCert, and only dwResult comes back.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_OWNER_Activate(int usCertLen, string bpCert);
        public string OWNER_Activate(int usCertLen, string bpCert) => Result(PPC_OWNER_Activate(usCertLen, bpCert));

        /// <summary>
        /// dwDataLen is a uint, the only unsigned parameter in the class, so a caller cannot give
        /// it a negative value.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_EncryptData(int bKeyType, int bIndex, string sEncWKey, int bEncMode, uint dwDataLen, string sData, StringBuilder sEncData);
        public string EncryptData(int bKeyType, int bIndex, string sEncWKey, int bEncMode, uint dwDataLen, string sData)
        {
            StringBuilder sEncData = new StringBuilder(TextSize);
            return Result(PPC_EncryptData(bKeyType, bIndex, sEncWKey, bEncMode, dwDataLen, sData, sEncData), "sEncData", sEncData);
        }

        /// <summary>
        /// The CARD_Tracks_Encrypted calls follow the Start, Get and Stop shape, and this class
        /// keeps nothing between them.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_CARD_Tracks_Encrypted_Start(int usTimeout, int bCardOption, int bAlgorithm, int bMode, int bPAD, int bIndex, int bKeyOpt, string sEncWKey);
        public string CARD_Tracks_Encrypted_Start(int usTimeout, int bCardOption, int bAlgorithm, int bMode, int bPAD, int bIndex, int bKeyOpt, string sEncWKey) => Result(PPC_CARD_Tracks_Encrypted_Start(usTimeout, bCardOption, bAlgorithm, bMode, bPAD, bIndex, bKeyOpt, sEncWKey));

        [DllImport("PPC")] static extern int PPC_CARD_Tracks_Encrypted_Get(StringBuilder sTrack1, StringBuilder sTrack2, StringBuilder sTrack3, StringBuilder sKSN);
        public string CARD_Tracks_Encrypted_Get()
        {
            StringBuilder sTrack1 = new StringBuilder(TextSize);
            StringBuilder sTrack2 = new StringBuilder(TextSize);
            StringBuilder sTrack3 = new StringBuilder(TextSize);
            StringBuilder sKSN = new StringBuilder(TextSize);
            // Returns the three track keys used by the plain card reads, plus sKSN.
            return Result(PPC_CARD_Tracks_Encrypted_Get(sTrack1, sTrack2, sTrack3, sKSN), "sTrack1", sTrack1, "sTrack2", sTrack2, "sTrack3", sTrack3, "sKSN", sKSN);
        }

        [DllImport("PPC")] static extern int PPC_CARD_Tracks_Encrypted_Stop();
        public string CARD_Tracks_Encrypted_Stop() => Result(PPC_CARD_Tracks_Encrypted_Stop());

        /// <summary>
        /// The PIN block and both keys go in as text, and the result comes back under sPIN.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_Decrypt_PINBlock_ANSI0(string sPAN, string sPINBlock, string sEncWorkingKey, string sMasterKey, StringBuilder sPIN);
        public string Decrypt_PINBlock_ANSI0(string sPAN, string sPINBlock, string sEncWorkingKey, string sMasterKey)
        {
            StringBuilder sPIN = new StringBuilder(TextSize);
            return Result(PPC_Decrypt_PINBlock_ANSI0(sPAN, sPINBlock, sEncWorkingKey, sMasterKey, sPIN), "sPIN", sPIN);
        }

        /// <summary>
        /// Takes bKeyType, sKSN and sBDK in place of the working and master keys used by
        /// Decrypt_PINBlock_ANSI0, and returns the same sPIN key.
        /// </summary>
        [DllImport("PPC")] static extern int PPC_Decrypt_PINBlock_DUKPT(string sPAN, string sPINBlock, int bKeyType, string sKSN, string sBDK, StringBuilder sPIN);
        public string Decrypt_PINBlock_DUKPT(string sPAN, string sPINBlock, int bKeyType, string sKSN, string sBDK)
        {
            StringBuilder sPIN = new StringBuilder(TextSize);
            return Result(PPC_Decrypt_PINBlock_DUKPT(sPAN, sPINBlock, bKeyType, sKSN, sBDK, sPIN), "sPIN", sPIN);
        }

        [DllImport("PPC")] static extern int PPC_Decrypt_MSR_ANSI0(int bMode, string sEncWorkingKey, string sMasterKey, string sTrack1, string sTrack2, string sTrack3, StringBuilder sTrack1Out, StringBuilder sTrack2Out, StringBuilder sTrack3Out);
        public string Decrypt_MSR_ANSI0(int bMode, string sEncWorkingKey, string sMasterKey, string sTrack1, string sTrack2, string sTrack3)
        {
            StringBuilder sTrack1Out = new StringBuilder(TextSize);
            StringBuilder sTrack2Out = new StringBuilder(TextSize);
            StringBuilder sTrack3Out = new StringBuilder(TextSize);
            // The output buffers are reported under sTrack1, sTrack2 and sTrack3, the same names
            // as the input parameters. The JSON therefore matches the key names of the card reads,
            // even though the buffers are named with an Out suffix.
            return Result(PPC_Decrypt_MSR_ANSI0(bMode, sEncWorkingKey, sMasterKey, sTrack1, sTrack2, sTrack3, sTrack1Out, sTrack2Out, sTrack3Out), "sTrack1", sTrack1Out, "sTrack2", sTrack2Out, "sTrack3", sTrack3Out);
        }
    }
}
