/*
 * Declares the parameter shapes for the Ppc_Json API calls, one class per operation. Each class is
 * made only of public fields, with no constructors, methods or validation. Rules about ranges,
 * lengths, or which fields matter in a given mode are not enforced by these types. A field left
 * unset keeps the language default: 0 for numbers, '\0' for char, and null for strings and the
 * byte array. Several operations share an identical field set, and one class combines two others.
 */
namespace Cyvinix.PPC.Json.API.Parameters
{
    /// <summary>
    /// Declares no fields, so an instance carries no values at all.
    /// </summary>
    public class Ppc_Json { }

    public class Ppc_Json_FindPort { public int bType; }

    public class Ppc_Json_OpenSerial { public string pbPort; }

    public class Ppc_Json_GetByteSerial { public int ulToutMs; }

    /// <summary>
    /// Has the same single string field as Ppc_Json_OpenSerial.
    /// </summary>
    public class Ppc_Json_TookCandle { public string pbPort; }

    public class Ppc_Json_SelStdPerfMode { public int bMode; }

    public class Ppc_Json_LockDown
    {
        public int bBackLight;
        public int bLed;
        public int bBeepType;
        public int dwLockTimeout;
        public string sMessage;
    }

    public class Ppc_Json_RequestKBDEntry { public int bTimeout; }

    /// <summary>
    /// Uses nine fixed item slots rather than an array. bNumItems is a separate count, and the
    /// class does not keep it in step with how many sItem fields are filled. For example, bNumItems
    /// = 3 with sItem4 set is stored exactly as given.
    /// </summary>
    public class Ppc_Json_IntelligentMenuGen
    {
        public string sTitle;
        public int bNumItems;
        public int bUseNumKeys;
        public string sItem1;
        public string sItem2;
        public string sItem3;
        public string sItem4;
        public string sItem5;
        public string sItem6;
        public string sItem7;
        public string sItem8;
        public string sItem9;
    }

    public class Ppc_Json_Sound
    {
        public int usFrequency;
        public int usDuration;
    }

    public class Ppc_Json_LCD_DisplayString
    {
        public int usXStart;
        public int usYStart;
        public int bFontSize;
        public string szString;
    }

    public class Ppc_Json_SetIdlePrompt
    {
        public string sPrompt1;
        public string sPrompt2;
    }

    public class Ppc_Json_SetProcessPrompt { public string sPrompt; }

    public class Ppc_Json_DisplayString
    {
        public int bLine;
        public string sString;
    }

    public class Ppc_Json_DisplayString_4Lines
    {
        public int usTimeout;
        public string sStringLine1;
        public string sStringLine2;
        public string sStringLine3;
        public string sStringLine4;
    }

    /// <summary>
    /// ClearScreen is an int, not a bool, so any integer value is stored unchanged.
    /// </summary>
    public class Ppc_Json_DisplayFormattedText
    {
        public int ClearScreen;
        public int bLine;
        public int bColumn;
        public string FormattedText;
    }

    /// <summary>
    /// Follows the same pattern as the menu parameters, with eight item slots and no title or
    /// number-key field.
    /// </summary>
    public class Ppc_Json_DisplayRotating
    {
        public int bNumItems;
        public string sItem1;
        public string sItem2;
        public string sItem3;
        public string sItem4;
        public string sItem5;
        public string sItem6;
        public string sItem7;
        public string sItem8;
    }

    /// <summary>
    /// usImageSize is its own field and is not derived from pabImage.Length. Keeping the two equal
    /// is left to whatever fills the object.
    /// </summary>
    public class Ppc_Json_IMG_Display
    {
        public int usXStart;
        public int usYStart;
        public int usImageWidth;
        public byte[] pabImage;
        public int usImageSize;
    }

    public class Ppc_Json_SetLED { public int bOnOff; }

    public class Ppc_Json_SetLED_Opt
    {
        public int bOnOff;
        public int bLED;
    }

    public class Ppc_Json_ActivateCardReader { public int bTracks; }

    /// <summary>
    /// Has the same single-field shape as Ppc_Json_ReadMagCard_Start.
    /// </summary>
    public class Ppc_Json_ReadMagCard { public int bTimeout; }

    public class Ppc_Json_ReadMagCard_Start { public int bTimeout; }

    public class Ppc_Json_MSC_Read_Start { public int ulTimeoutms; }

    /// <summary>
    /// Ppc_Json_CheckSMC, Ppc_Json_ResetSMC, Ppc_Json_InitSMC and Ppc_Json_SMC_EMV_AIDGet all carry
    /// only bReader.
    /// </summary>
    public class Ppc_Json_CheckSMC { public int bReader; }

    public class Ppc_Json_ResetSMC { public int bReader; }

    public class Ppc_Json_SendSMCDataCmd
    {
        public int bReader;
        public string sCmd;
    }

    public class Ppc_Json_InitSMC { public int bReader; }

    public class Ppc_Json_SMC_ReadTracks
    {
        public int bReader;
        public string sMsgInsert;
        public string sMsgProcessing;
    }

    /// <summary>
    /// Adds a tag list and an AID string to the reader index that the other smart-card classes
    /// carry alone.
    /// </summary>
    public class Ppc_Json_SMC_EMV_TagsGet
    {
        public int bReader;
        public string szTags;
        public string szAID;
    }

    public class Ppc_Json_SMC_EMV_AIDGet { public int bReader; }

    public class Ppc_Json_MF_Authenticate
    {
        public int usBlockAddress;
        public int cType;
        public string szKey;
        public string szSerialNumber;
    }

    public class Ppc_Json_MF_DataRead
    {
        public int usBlockAddress;
        public int bBlockByte;
        public int dwDataLen;
    }

    /// <summary>
    /// Repeats Ppc_Json_MF_DataRead's three fields and adds szData. dwDataLen is stored
    /// independently of szData's length.
    /// </summary>
    public class Ppc_Json_MF_DataWrite
    {
        public int usBlockAddress;
        public int bBlockByte;
        public int dwDataLen;
        public string szData;
    }

    public class Ppc_Json_MF_ValueCommand
    {
        public int usBlockOrigin;
        public int usBlockDestination;
        public string cOperation;
        public int iValue;
    }

    public class Ppc_Json_MF_BlockConfigGet { public int usBlockAddress; }

    public class Ppc_Json_MF_BlockConfigSet
    {
        public int usBlockAddress;
        public string szKeyA;
        public string szKeyB;
        public int bConfiFlags;
    }

    public class Ppc_Json_MF_KeyChange
    {
        public int usBlockAddress;
        public string szKeyA;
        public string szKeyB;
    }

    public class Ppc_Json_Error_Message_Debug { public int dwResult; }

    public class Ppc_Json_GetKeyKSN
    {
        public int bType;
        public int bIndex;
    }

    /// <summary>
    /// Holds Ppc_Json_StartPINBlock's fields, then Ppc_Json_GetPINBlock's fields, each group in its
    /// original order. GetPINBlock's screen fields would clash with the names in the first group,
    /// so they appear at the end with an A suffix.
    /// </summary>
    public class Ppc_Json_CapturePINBlock
    {
        public int bPINMin;
        public int bPINMax;
        public int bClear;
        public int bAutoEnd;
        public int usTimeout;
        public int bScreenStyle;
        public int bPwdLine;
        public int bLine1;
        public string sMsgLine1;
        public int bLine2;
        public string sMsgLine2;
        public int bLine3;
        public string sMsgLine3;
        public int bLine4;
        public string sMsgLine4;
        /// <summary>
        /// From here through bTimeMsg, the fields repeat Ppc_Json_GetPINBlock's key and format
        /// fields one for one.
        /// </summary>
        public int bMode;
        public int bIndex;
        public int bKeyOpt;
        public string sEncWKey;
        public int bFormat;
        public int bPAD;
        public int bCN;
        public string sPAN;
        public int bTimeMsg;
        /// <summary>
        /// These correspond to Ppc_Json_GetPINBlock's bScreenStyle, bLine1, sMsgLine1, bLine2 and
        /// sMsgLine2.
        /// </summary>
        public int bScreenStyleA;
        public int bLine1A;
        public string sMsgLine1A;
        public int bLine2A;
        public string sMsgLine2A;
    }

    public class Ppc_Json_StartPINBlock
    {
        public int bPINMin;
        public int bPINMax;
        public int bClear;
        public int bAutoEnd;
        public int usTimeout;
        public int bScreenStyle;
        public int bPwdLine;
        public int bLine1;
        public string sMsgLine1;
        public int bLine2;
        public string sMsgLine2;
        public int bLine3;
        public string sMsgLine3;
        public int bLine4;
        public string sMsgLine4;
    }

    public class Ppc_Json_GetPINBlock
    {
        public int bMode;
        public int bIndex;
        public int bKeyOpt;
        public string sEncWKey;
        public int bFormat;
        public int bPAD;
        public int bCN;
        public string sPAN;
        public int bTimeMsg;
        public int bScreenStyle;
        public int bLine1;
        public string sMsgLine1;
        public int bLine2;
        public string sMsgLine2;
    }

    public class Ppc_Json_EMVDisplayString { public string sString; }

    public class Ppc_Json_EMVTimeStampConfig
    {
        public int eAction;
        public string szTimeStampValue;
    }

    public class Ppc_Json_EMVGetPIN
    {
        public int bMode;
        public int bKeyIndex;
        public string sEncWKey;
        public string sPAN;
        public int bPINMin;
        public int bPINMax;
        public string sMsgLine1;
        public string sMsgLine2;
    }

    /// <summary>
    /// Has exactly the same fields as Ppc_Json_RestartGetEMVCard_NB.
    /// </summary>
    public class Ppc_Json_StartGetEMVCard_NB
    {
        public int bTimeout;
        public int bNetworkType;
        public int bAppType;
        public string sIniAmount;
        public string sDate;
        public string sHour;
        public string sTimeStamp;
    }

    public class Ppc_Json_RestartGetEMVCard_NB
    {
        public int bTimeout;
        public int bNetworkType;
        public int bAppType;
        public string sIniAmount;
        public string sDate;
        public string sHour;
        public string sTimeStamp;
    }

    /// <summary>
    /// Carries the same seven values as the _NB start and restart classes. However, the network
    /// field here is named bNetwork instead of bNetworkType, so copying fields by name between them
    /// needs that one mapping.
    /// </summary>
    public class Ppc_Json_GetEMVCard
    {
        public int bTimeout;
        public int bNetwork;
        public int bAppType;
        public string sIniAmount;
        public string sDate;
        public string sHour;
        public string sTimeStamp;
    }

    /// <summary>
    /// Holds amounts, thresholds and tag lists as strings and flags and percentages as ints. No
    /// relation between fields, such as bTargetPerc against bMaxTargetPerc, is checked here.
    /// </summary>
    public class Ppc_Json_CheckEMVCard
    {
        public int bTimeout;
        public string sFinalAmount;
        public string sCashBackAmount;
        public int bExceptList;
        public int bAlwaysOnline;
        public int bPINReq;
        public int bEncMode;
        public int bIndex;
        public string sEncWK;
        public int bEMVRisk;
        public string sFloorLimit;
        public int bTargetPerc;
        public string sThresValue;
        public int bMaxTargetPerc;
        public string sAcquirerParam;
        public string sInTags;
        public string sOptTags;
    }

    public class Ppc_Json_FinishEMVCard
    {
        public int bHostComm;
        public int bGradeIssuer;
        public int bAuthRespCode;
        public string sRecvData;
        public string sInTags;
    }

    public class Ppc_Json_RemoveCard
    {
        public int bTimeout;
        public string sMessage;
    }

    public class Ppc_Json_ChangeEMVCardPasswordStart
    {
        public string sAppAID;
        public string sTagList;
    }

    public class Ppc_Json_ChangeEMVCardPasswordFinish
    {
        public int uiFlags;
        public string sNewEncPIN;
        public string sUnblockMAC;
    }

    public class Ppc_Json_FWInfoGet { public int eModule; }

    public class Ppc_Json_RTCGet { public int eRTC; }

    /// <summary>
    /// The Bluetooth classes use char fields where the rest of the file uses int, so an unset field
    /// is '\0' rather than 0.
    /// </summary>
    public class Ppc_Json_BT_InformationGet
    {
        public char cSourceInfo;
        public char cTypeInfo;
    }

    public class Ppc_Json_BT_InformationSet
    {
        public char cSourceInfo;
        public char cTypeInfo;
        public string bpValue;
    }

    public class Ppc_Json_BT_PairListManagement { public char cTypeInfo; }

    public class Ppc_Json_InterfaceConfig { public char cConfig; }

    /// <summary>
    /// eNetwork is a byte, holding 0 to 255. The other e-prefixed fields in the file (eModule,
    /// eRTC, eType, ePurpose, eAction) are int.
    /// </summary>
    public class Ppc_Json_EMV_ModuleInfoGet { public byte eNetwork; }

    public class Ppc_Json_SetEMVTableFile { public string sPath; }

    /// <summary>
    /// Takes the three table payloads as strings, not byte arrays.
    /// </summary>
    public class Ppc_Json_EMVTableLoad_Buffer
    {
        public string sNetwork;
        public string sTimeStamp;
        public string pabTableDataAID;
        public string pabTableDataPBK;
        public string pabTableDataREV;
    }

    public class Ppc_Json_EMVEncryptBuffer
    {
        public int bKeyType;
        public int bIndex;
        public string sEncWKey;
        public string sData;
    }

    /// <summary>
    /// usModLen and usExpLen are stored beside bpMod and bpExp. Nothing here computes them from the
    /// strings, so the lengths and contents can differ.
    /// </summary>
    public class Ppc_Json_OWNER_ModeEnable
    {
        public int usIdx;
        public int usModLen;
        public string bpMod;
        public int usExpLen;
        public string bpExp;
    }

    /// <summary>
    /// usCertLen sits beside bpCert in the same way, as an independent value.
    /// </summary>
    public class Ppc_Json_OWNER_Activate
    {
        public int usCertLen;
        public string bpCert;
    }

    public class Ppc_Json_KeyMapGet
    {
        public int eType;
        public int ePurpose;
    }

    public class Ppc_Json_EncryptData
    {
        public int bKeyType;
        public int bIndex;
        public string sEncWKey;
        public int bEncMode;
        /// <summary>
        /// dwDataLen is the only uint in the file, so it cannot be negative. A length such as
        /// 3,000,000,000 fits here but would overflow the int dwDataLen of the MIFARE read and
        /// write classes.
        /// </summary>
        public uint dwDataLen;
        public string sData;
    }

    public class Ppc_Json_LCDBacklight { public int bOnOff; }

    public class Ppc_Json_CARD_Tracks_Encrypted_Start
    {
        public int usTimeout;
        public int bCardOption;
        public int bAlgorithm;
        public int bMode;
        public int bPAD;
        public int bIndex;
        public int bKeyOpt;
        public string sEncWKey;
    }

    /// <summary>
    /// Every input, including the key values (sMasterKey here, sBDK in the DUKPT class), is a plain
    /// string field. Any format or length check on them happens outside this class.
    /// </summary>
    public class Ppc_Json_Decrypt_PINBlock_ANSI0
    {
        public string sPAN;
        public string sPINBlock;
        public string sEncWorkingKey;
        public string sMasterKey;
    }

    public class Ppc_Json_Decrypt_PINBlock_DUKPT
    {
        public string sPAN;
        public string sPINBlock;
        public int bKeyType;
        public string sKSN;
        public string sBDK;
    }

    /// <summary>
    /// Carries the three tracks side by side. The class does not say which of them may be null, so
    /// an unset track simply stays null.
    /// </summary>
    public class Ppc_Json_Decrypt_MSR_ANSI0
    {
        public int bMode;
        public string sEncWorkingKey;
        public string sMasterKey;
        public string sTrack1;
        public string sTrack2;
        public string sTrack3;
    }
}
