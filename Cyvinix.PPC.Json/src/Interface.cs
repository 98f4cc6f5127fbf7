/*
 * Dispatches calls named by a string, with their arguments as JSON text, to one shared Functions
 * instance, and returns that method's string result. The constructor fills a name-to-lambda table.
 * Each lambda deserializes its JSON with JavaScriptSerializer into a matching parameter class,
 * then passes that object's fields, in order, to the Functions method. Call looks the name up,
 * runs the lambda, and turns any exception into JSON error text. JsonApiDescription works in the
 * other direction: it uses reflection to pair each name in ppc.FunctionList with a parameter class
 * and list that class's fields and their type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvinix.PPC.Json.API;
using Cyvinix.PPC.Json.API.Parameters;
using System.Web.Script.Serialization;
using System.Reflection;
using System.Diagnostics;

namespace Cyvinix.PPC.Json
{
    /// <summary>
    /// Each instance creates its own Functions object, so two Interface instances don't share
    /// whatever state Functions keeps.
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// Keys are the exact names a caller passes to Call, compared case-sensitively by the
        /// default string comparer. Values take the raw JSON argument text and return the Functions
        /// result. The table is filled once by CreateCalls and only read afterward.
        /// </summary>
        Dictionary<string, Func<string, string>> calls;
        /// <summary>
        /// Every entry in calls forwards to this one Functions object, so whatever state Functions
        /// keeps carries over from one Call to the next on the same Interface.
        /// </summary>
        Functions ppc;

        /// <summary>
        /// The lambdas read ppc when they run, not when they are created, so the table only has to
        /// exist before the first Call; building it here guarantees that.
        /// </summary>
        public Interface()
        {
            ppc = new Functions();
            CreateCalls();
        }

        /// <summary>
        /// Always answers with a string: the Functions result on success, or an error object
        /// otherwise. For example, Call("PPC_Sound", "{\"usFrequency\":440,\"usDuration\":200}")
        /// deserializes into Ppc_Json_Sound and returns whatever ppc.Sound(440, 200) returns.
        /// </summary>
        public string Call(string functionName, string parameters)
        {
            try
            {
                // A null functionName makes the dictionary indexer throw ArgumentNullException,
                // which falls to the general handler below rather than the unknown-function one.
                return calls[functionName].Invoke(parameters);
            }
            catch (KeyNotFoundException)
            {
                // Any KeyNotFoundException raised while the call runs, not only by the lookup
                // above, gets this same fixed reply. The text is written by hand, so its spacing
                // differs from the serializer's output, although both parse to the same JSON
                // shape.
                return "{\"error\": \"Unknown function\"}";
            }
            catch (Exception e)
            {
                // Wrapping the message in an object lets the serializer escape any quotes or
                // backslashes in e.Message, so the reply stays valid JSON of the form
                // {"error":"..."}.
                PPCJsonResponse jsonResponse = new PPCJsonResponse();
                jsonResponse.error = e.Message;
                return new JavaScriptSerializer().Serialize(jsonResponse);
            }
        }

        /// <summary>
        /// Shape of the error reply. JavaScriptSerializer writes public fields, so this single
        /// field becomes the only JSON property.
        /// </summary>
        private class PPCJsonResponse
        {
            /// <summary>
            /// Call overwrites this with the exception message just before serializing.
            /// </summary>
            public string error = "";
        }

        /// <summary>
        /// One entry of the listing built by JsonApiDescription: a function name and a map from
        /// each parameter field name to the short .NET type name of that field.
        /// </summary>
        public class CallDescription
        {
            /// <summary>
            /// Set only by the constructor; the setter is private, so outside code can't swap the
            /// name afterward.
            /// </summary>
            public string Function { get; private set; }

            /// <summary>
            /// The setter is private, but the dictionary it holds is still mutable through the
            /// returned reference.
            /// </summary>
            public Dictionary<string, string> Parameters { get; private set; }

            public CallDescription(string function, Dictionary<string, string> parameters)
            {
                this.Function = function;
                this.Parameters = parameters;
            }
        }

        /// <summary>
        /// Rebuilt by reflection on every get, so each read scans the assembly again. A function
        /// with no matching parameter class is still listed, with an empty parameter map.
        /// </summary>
        public CallDescription[] JsonApiDescription
        {
            get
            {
                List<CallDescription> descriptions = new List<CallDescription>();

                // Starts with every type in the assembly that holds Ppc_Json, not only parameter
                // classes. Each class matched below is removed, and whatever is left at the end
                // gets traced as unpaired.
                List<Type> classes = new List<Type>();
                classes.AddRange(Assembly.GetAssembly(typeof(Ppc_Json)).GetTypes());

                foreach (string function in ppc.FunctionList)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    // Lookup works by naming convention: for a function string "FindPort", the
                    // name is Ppc_Json's full name plus "_FindPort". Type.GetType with a name that
                    // isn't assembly-qualified searches only the calling assembly and mscorlib,
                    // and returns null when nothing matches.
                    Type @class = Type.GetType(typeof(Ppc_Json).FullName+"_"+function);
                    if (@class != null)
                    {
                        // GetFields() returns public fields only, both instance and static;
                        // properties are not listed. A field declared as byte bType would add the
                        // pair "bType" → "Byte".
                        foreach (FieldInfo field in @class.GetFields())
                        {
                            dict.Add(field.Name, field.FieldType.Name);
                        }
                        // GetTypes lists each type once, so one Remove takes a matched class fully
                        // out of the leftover list. If FunctionList repeats a name, the second
                        // Remove finds nothing, but the entry is still added again below.
                        classes.Remove(@class);
                    }
                    descriptions.Add(new CallDescription(function, dict));
                }
                // Every type left unmatched is reported, including Ppc_Json itself and any other
                // non-parameter type in that assembly, since the list was never narrowed to
                // parameter classes.
                foreach (Type type in classes)
                {
                    // This only writes to the configured trace listeners; it has no effect on the
                    // array returned.
                    Trace.WriteLine("Parameter class missing function: "+type.Name);
                }

                // Array order follows ppc.FunctionList, with one CallDescription per listed name.
                return descriptions.ToArray();
            }
        }


        /// <summary>
        /// Registers one entry per exposed name. Dictionary.Add throws ArgumentException on a
        /// repeated key, so registering a name twice makes the constructor fail. Each lambda
        /// creates a fresh serializer and argument object on every call, so entries share nothing
        /// but ppc. A property missing from the JSON leaves its field at the default value (0,
        /// false or null). A value that can't be converted to the field's type makes Deserialize
        /// throw, and Call reports that as an error object.
        /// </summary>
        private void CreateCalls()
        {
            calls = new Dictionary<string, Func<string, string>>();

            // Pattern for every entry that takes arguments: JSON property names bind to the
            // parameter class's field names, and the fields are then passed by position in the
            // order the Functions method declares.
            calls.Add("PPC_FindPort", (string jsonParams) =>
                {
                    Ppc_Json_FindPort args = new JavaScriptSerializer().Deserialize<Ppc_Json_FindPort>(jsonParams);
                    return ppc.FindPort(args.bType);
                });

            // No check is made here that pbPort holds a usable value; it reaches Functions exactly
            // as deserialized.
            calls.Add("PPC_OpenSerial", (string jsonParams) =>
                {
                    Ppc_Json_OpenSerial args = new JavaScriptSerializer().Deserialize<Ppc_Json_OpenSerial>(jsonParams);
                    return ppc.OpenSerial(args.pbPort);
                });

            // Entries like this one never read jsonParams, so any text, including an empty string
            // or null, is accepted and ignored.
            calls.Add("PPC_CloseSerial", (string jsonParams) =>
                {
                    return ppc.CloseSerial();
                });

            calls.Add("PPC_PurgeSerial", (string jsonParams) =>
                {
                    return ppc.PurgeSerial();
                });

            // No range checks happen here. Any number that fits the field's type reaches Functions
            // unchanged.
            calls.Add("PPC_GetByteSerial", (string jsonParams) =>
                {
                    Ppc_Json_GetByteSerial args = new JavaScriptSerializer().Deserialize<Ppc_Json_GetByteSerial>(jsonParams);
                    return ppc.GetByteSerial(args.ulToutMs);
                });

            calls.Add("PPC_AliveTest", (string jsonParams) =>
                {
                    return ppc.AliveTest();
                });

            // This key uses the PP_ prefix, unlike most entries, so callers must send exactly
            // "PP_TookCandle"; sending "PPC_TookCandle" gets the unknown-function reply.
            calls.Add("PP_TookCandle", (string jsonParams) =>
                {
                    Ppc_Json_TookCandle args = new JavaScriptSerializer().Deserialize<Ppc_Json_TookCandle>(jsonParams);
                    return ppc.TookCandle(args.pbPort);
                });

            // Also registered under the PP_ prefix, so the PPC_ spelling is not found.
            calls.Add("PP_PutCandle", (string jsonParams) =>
                {
                    return ppc.PutCandle();
                });

            // bMode is forwarded unchecked; which values are accepted is decided by Functions.
            calls.Add("PPC_SelStdPerfMode", (string jsonParams) =>
                {
                    Ppc_Json_SelStdPerfMode args = new JavaScriptSerializer().Deserialize<Ppc_Json_SelStdPerfMode>(jsonParams);
                    return ppc.SelStdPerfMode(args.bMode);
                });

            calls.Add("PPC_OperationMode_Get", (string jsonParams) =>
                {
                    return ppc.OperationMode_Get();
                });

            calls.Add("PPC_SYS_StatusGet", (string jsonParams) =>
                {
                    return ppc.SYS_StatusGet();
                });

            // Five fields are passed in the Functions parameter order. Reordering properties in
            // the JSON changes nothing, since binding is by name, but reordering this argument
            // list would change which value lands in which parameter.
            calls.Add("PPC_LockDown", (string jsonParams) =>
                {
                    Ppc_Json_LockDown args = new JavaScriptSerializer().Deserialize<Ppc_Json_LockDown>(jsonParams);
                    return ppc.LockDown(args.bBackLight, args.bLed, args.bBeepType, args.dwLockTimeout, args.sMessage);
                });

            calls.Add("PPC_PowerReset", (string jsonParams) =>
                {
                    return ppc.PowerReset();
                });

            calls.Add("PPC_GetSerialNumber", (string jsonParams) =>
                {
                    return ppc.GetSerialNumber();
                });

            // GetFWInfo, GetFWInfoEx and FWInfoGet are three separate keys with separate Functions
            // methods; only FWInfoGet reads a JSON argument.
            calls.Add("PPC_GetFWInfo", (string jsonParams) =>
                {
                    return ppc.GetFWInfo();
                });

                calls.Add("PPC_GetFWInfoEx", (string jsonParams) =>
                {
                    return ppc.GetFWInfoEx();
                });

                // eModule is deserialized from the JSON into the field's declared type; a value
                // that can't be converted makes Deserialize throw.
                calls.Add("PPC_FWInfoGet", (string jsonParams) =>
                {
                    Ppc_Json_FWInfoGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_FWInfoGet>(jsonParams);
                    return ppc.FWInfoGet(args.eModule);
                });

            // GetRTC takes no argument, while RTCGet below selects by the eRTC field; they are
            // independent entries.
            calls.Add("PPC_GetRTC", (string jsonParams) =>
                {
                    return ppc.GetRTC();
                });

            calls.Add("PPC_RTCGet", (string jsonParams) =>
            {
                Ppc_Json_RTCGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_RTCGet>(jsonParams);
                return ppc.RTCGet(args.eRTC);
            });
            
            calls.Add("PPC_RequestKBDEntry", (string jsonParams) =>
                {
                    Ppc_Json_RequestKBDEntry args = new JavaScriptSerializer().Deserialize<Ppc_Json_RequestKBDEntry>(jsonParams);
                    return ppc.RequestKBDEntry(args.bTimeout);
                });

            // All nine item fields are always passed, whatever bNumItems holds. Items absent from
            // the JSON arrive as null, and how that is handled is up to Functions.
            calls.Add("PPC_IntelligentMenuGen", (string jsonParams) =>
                {
                    Ppc_Json_IntelligentMenuGen args = new JavaScriptSerializer().Deserialize<Ppc_Json_IntelligentMenuGen>(jsonParams);
                    return ppc.IntelligentMenuGen(args.sTitle, args.bNumItems, args.bUseNumKeys, args.sItem1, args.sItem2, args.sItem3, args.sItem4, args.sItem5, args.sItem6, args.sItem7, args.sItem8, args.sItem9);
                });

            calls.Add("PPC_Sound", (string jsonParams) =>
                {
                    Ppc_Json_Sound args = new JavaScriptSerializer().Deserialize<Ppc_Json_Sound>(jsonParams);
                    return ppc.Sound(args.usFrequency, args.usDuration);
                });

            // ClearDisplay and LCD_Clear are distinct keys mapped to distinct Functions methods,
            // even though neither takes arguments.
            calls.Add("PPC_ClearDisplay", (string jsonParams) =>
                {
                    return ppc.ClearDisplay();
                });

            calls.Add("PPC_LCD_Clear", (string jsonParams) =>
                {
                    return ppc.LCD_Clear();
                });

            // Position and font size go to Functions untouched; nothing here checks them against
            // the display.
            calls.Add("PPC_LCD_DisplayString", (string jsonParams) =>
                {
                    Ppc_Json_LCD_DisplayString args = new JavaScriptSerializer().Deserialize<Ppc_Json_LCD_DisplayString>(jsonParams);
                    return ppc.LCD_DisplayString(args.usXStart, args.usYStart, args.bFontSize, args.szString);
                });

            // Either prompt may be missing from the JSON and then arrives as null.
            calls.Add("PPC_SetIdlePrompt", (string jsonParams) =>
                {
                    Ppc_Json_SetIdlePrompt args = new JavaScriptSerializer().Deserialize<Ppc_Json_SetIdlePrompt>(jsonParams);
                    return ppc.SetIdlePrompt(args.sPrompt1, args.sPrompt2);
                });

            calls.Add("PPC_SetProcessPrompt", (string jsonParams) =>
                {
                    Ppc_Json_SetProcessPrompt args = new JavaScriptSerializer().Deserialize<Ppc_Json_SetProcessPrompt>(jsonParams);
                    return ppc.SetProcessPrompt(args.sPrompt);
                });

            calls.Add("PPC_DisplayString", (string jsonParams) =>
                {
                    Ppc_Json_DisplayString args = new JavaScriptSerializer().Deserialize<Ppc_Json_DisplayString>(jsonParams);
                    return ppc.DisplayString(args.bLine, args.sString);
                });

            // The timeout comes first in the argument list even though it is unrelated to the four
            // text lines after it; the order must match the Functions signature.
            calls.Add("PPC_DisplayString_4Lines", (string jsonParams) =>
                {
                    Ppc_Json_DisplayString_4Lines args = new JavaScriptSerializer().Deserialize<Ppc_Json_DisplayString_4Lines>(jsonParams);
                    return ppc.DisplayString_4Lines(args.usTimeout, args.sStringLine1, args.sStringLine2, args.sStringLine3, args.sStringLine4);
                });

            calls.Add("PPC_DisplayFormattedText", (string jsonParams) =>
                {
                    Ppc_Json_DisplayFormattedText args = new JavaScriptSerializer().Deserialize<Ppc_Json_DisplayFormattedText>(jsonParams);
                    return ppc.DisplayFormattedText(args.ClearScreen, args.bLine, args.bColumn, args.FormattedText);
                });

            // All eight item fields are always passed regardless of bNumItems, with any absent
            // ones as null.
            calls.Add("PPC_DisplayRotating", (string jsonParams) =>
                {
                    Ppc_Json_DisplayRotating args = new JavaScriptSerializer().Deserialize<Ppc_Json_DisplayRotating>(jsonParams);
                    return ppc.DisplayRotating(args.bNumItems, args.sItem1, args.sItem2, args.sItem3, args.sItem4, args.sItem5, args.sItem6, args.sItem7, args.sItem8);
                });

            calls.Add("PPC_TransactionCompleted", (string jsonParams) =>
                {
                    return ppc.TransactionCompleted();
                });

            calls.Add("PPC_LCDBacklight", (string jsonParams) =>
                {
                    Ppc_Json_LCDBacklight args = new JavaScriptSerializer().Deserialize<Ppc_Json_LCDBacklight>(jsonParams);
                    return ppc.LCDBacklight(args.bOnOff);
                });

            // The image data and its size arrive as two separate fields; nothing here ties one to
            // the other before forwarding.
            calls.Add("PPC_IMG_Display", (string jsonParams) =>
                {
                    Ppc_Json_IMG_Display args = new JavaScriptSerializer().Deserialize<Ppc_Json_IMG_Display>(jsonParams);
                    return ppc.IMG_Display(args.usXStart, args.usYStart, args.usImageWidth, args.pabImage, args.usImageSize);
                });

            calls.Add("PPC_SetLED", (string jsonParams) =>
                {
                    Ppc_Json_SetLED args = new JavaScriptSerializer().Deserialize<Ppc_Json_SetLED>(jsonParams);
                    return ppc.SetLED(args.bOnOff);
                });

            // SetLED takes only an on/off value, while SetLED_Opt also selects bLED; they are
            // separate entries.
            calls.Add("PPC_SetLED_Opt", (string jsonParams) =>
                {
                    Ppc_Json_SetLED_Opt args = new JavaScriptSerializer().Deserialize<Ppc_Json_SetLED_Opt>(jsonParams);
                    return ppc.SetLED_Opt(args.bLED, args.bOnOff);
                });

            calls.Add("PPC_DisplaySwipeCard", (string jsonParams) =>
                {
                    return ppc.DisplaySwipeCard();
                });

            calls.Add("PPC_ActivateCardReader", (string jsonParams) =>
                {
                    Ppc_Json_ActivateCardReader args = new JavaScriptSerializer().Deserialize<Ppc_Json_ActivateCardReader>(jsonParams);
                    return ppc.ActivateCardReader(args.bTracks);
                });

            calls.Add("PPC_IgnoreCardSwipe", (string jsonParams) =>
                {
                    return ppc.IgnoreCardSwipe();
                });

            calls.Add("PPC_ReadMagCard", (string jsonParams) =>
                {
                    Ppc_Json_ReadMagCard args = new JavaScriptSerializer().Deserialize<Ppc_Json_ReadMagCard>(jsonParams);
                    return ppc.ReadMagCard(args.bTimeout);
                });

            // Start, Get and Stop are three independent entries. Nothing here enforces their order
            // or tracks whether a read is under way, so that sequencing rests with the caller and
            // Functions.
            calls.Add("PPC_ReadMagCard_Start", (string jsonParams) =>
                {
                    Ppc_Json_ReadMagCard_Start args = new JavaScriptSerializer().Deserialize<Ppc_Json_ReadMagCard_Start>(jsonParams);
                    return ppc.ReadMagCard_Start(args.bTimeout);
                });

            calls.Add("PPC_ReadMagCard_Get", (string jsonParams) =>
                {
                    return ppc.ReadMagCard_Get();
                });

            calls.Add("PPC_ReadMagCard_Stop", (string jsonParams) =>
                {
                    return ppc.ReadMagCard_Stop();
                });

            // Same start/get/stop pattern as ReadMagCard above, again with no state kept in this
            // class.
            calls.Add("PPC_MSC_Read_Start", (string jsonParams) =>
                {
                    Ppc_Json_MSC_Read_Start args = new JavaScriptSerializer().Deserialize<Ppc_Json_MSC_Read_Start>(jsonParams);
                    return ppc.MSC_Read_Start(args.ulTimeoutms);
                });

            calls.Add("PPC_MSC_Read_Get", (string jsonParams) =>
                {
                    return ppc.MSC_Read_Get();
                });

            calls.Add("PPC_MSC_Read_Stop", (string jsonParams) =>
                {
                    return ppc.MSC_Read_Stop();
                });

            // Every smart-card entry from here on takes bReader from the JSON and forwards it
            // unchecked.
            calls.Add("PPC_CheckSMC", (string jsonParams) =>
                {
                    Ppc_Json_CheckSMC args = new JavaScriptSerializer().Deserialize<Ppc_Json_CheckSMC>(jsonParams);
                    return ppc.CheckSMC(args.bReader);
                });

            calls.Add("PPC_ResetSMC", (string jsonParams) =>
                {
                    Ppc_Json_ResetSMC args = new JavaScriptSerializer().Deserialize<Ppc_Json_ResetSMC>(jsonParams);
                    return ppc.ResetSMC(args.bReader);
                });

            // The command travels as a string field and is passed through as is; its encoding is
            // whatever Functions expects.
            calls.Add("PPC_SendSMCDataCmd", (string jsonParams) =>
                {
                    Ppc_Json_SendSMCDataCmd args = new JavaScriptSerializer().Deserialize<Ppc_Json_SendSMCDataCmd>(jsonParams);
                    return ppc.SendSMCDataCmd(args.bReader, args.sCmd);
                });

            calls.Add("PPC_InitSMC", (string jsonParams) =>
                {
                    Ppc_Json_InitSMC args = new JavaScriptSerializer().Deserialize<Ppc_Json_InitSMC>(jsonParams);
                    return ppc.InitSMC(args.bReader);
                });

            calls.Add("PPC_SMC_ReadTracks", (string jsonParams) =>
                {
                    Ppc_Json_SMC_ReadTracks args = new JavaScriptSerializer().Deserialize<Ppc_Json_SMC_ReadTracks>(jsonParams);
                    return ppc.SMC_ReadTracks(args.bReader, args.sMsgInsert, args.sMsgProcessing);
                });

            // szTags and szAID go to Functions unchanged.
            calls.Add("PPC_SMC_EMV_TagsGet", (string jsonParams) =>
                {
                    Ppc_Json_SMC_EMV_TagsGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_SMC_EMV_TagsGet>(jsonParams);
                    return ppc.SMC_EMV_TagsGet(args.bReader, args.szTags, args.szAID);
                });

            calls.Add("PPC_SMC_EMV_AIDGet", (string jsonParams) =>
                {
                    Ppc_Json_SMC_EMV_AIDGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_SMC_EMV_AIDGet>(jsonParams);
                    return ppc.SMC_EMV_AIDGet(args.bReader);
                });

            calls.Add("PPC_MF_Activate", (string jsonParams) =>
                {
                    return ppc.MF_Activate();
                });

            // The key and serial number are JSON strings passed straight through, in the order
            // Functions declares.
            calls.Add("PPC_MF_Authenticate", (string jsonParams) =>
                {
                    Ppc_Json_MF_Authenticate args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_Authenticate>(jsonParams);
                    return ppc.MF_Authenticate(args.usBlockAddress, args.cType, args.szKey, args.szSerialNumber);
                });

            calls.Add("PPC_MF_DataRead", (string jsonParams) =>
                {
                    Ppc_Json_MF_DataRead args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_DataRead>(jsonParams);
                    // dwDataLen is sent as its own field and is not derived from anything here.
                    return ppc.MF_DataRead(args.usBlockAddress, args.bBlockByte, args.dwDataLen);
                });

            // The data length and the data itself are separate fields; no check here makes them
            // agree.
            calls.Add("PPC_MF_DataWrite", (string jsonParams) =>
                {
                    Ppc_Json_MF_DataWrite args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_DataWrite>(jsonParams);
                    return ppc.MF_DataWrite(args.usBlockAddress, args.bBlockByte, args.dwDataLen, args.szData);
                });

            calls.Add("PPC_MF_ValueCommand", (string jsonParams) =>
                {
                    Ppc_Json_MF_ValueCommand args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_ValueCommand>(jsonParams);
                    // Origin comes before destination in the argument list, following the
                    // Functions signature.
                    return ppc.MF_ValueCommand(args.usBlockOrigin, args.usBlockDestination, args.cOperation, args.iValue);
                });

            calls.Add("PPC_MF_BlockConfigGet", (string jsonParams) =>
                {
                    Ppc_Json_MF_BlockConfigGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_BlockConfigGet>(jsonParams);
                    return ppc.MF_BlockConfigGet(args.usBlockAddress);
                });

            calls.Add("PPC_MF_BlockConfigSet", (string jsonParams) =>
                {
                    Ppc_Json_MF_BlockConfigSet args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_BlockConfigSet>(jsonParams);
                    // Both keys and the flags are forwarded in a single call.
                    return ppc.MF_BlockConfigSet(args.usBlockAddress, args.szKeyA, args.szKeyB, args.bConfiFlags);
                });

            calls.Add("PPC_MF_KeyChange", (string jsonParams) =>
                {
                    Ppc_Json_MF_KeyChange args = new JavaScriptSerializer().Deserialize<Ppc_Json_MF_KeyChange>(jsonParams);
                    return ppc.MF_KeyChange(args.usBlockAddress, args.szKeyA, args.szKeyB);
                });


                // cSourceInfo and cTypeInfo are forwarded in this order; InformationSet below adds
                // the value as a third argument.
                calls.Add("PPC_BT_InformationGet", (string jsonParams) =>
                {
                    Ppc_Json_BT_InformationGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_BT_InformationGet>(jsonParams);
                    return ppc.BT_InformationGet(args.cSourceInfo, args.cTypeInfo);
                });

                calls.Add("PPC_BT_InformationSet", (string jsonParams) =>
                {
                    Ppc_Json_BT_InformationSet args = new JavaScriptSerializer().Deserialize<Ppc_Json_BT_InformationSet>(jsonParams);
                    return ppc.BT_InformationSet(args.cSourceInfo, args.cTypeInfo, args.bpValue);
                });

                calls.Add("PPC_BT_PairListManagement", (string jsonParams) =>
                {
                    Ppc_Json_BT_PairListManagement args = new JavaScriptSerializer().Deserialize<Ppc_Json_BT_PairListManagement>(jsonParams);
                    return ppc.BT_PairListManagement(args.cTypeInfo);
                });

            // cConfig is forwarded unchecked.
            calls.Add("PPC_InterfaceConfig", (string jsonParams) =>
                {
                    Ppc_Json_InterfaceConfig args = new JavaScriptSerializer().Deserialize<Ppc_Json_InterfaceConfig>(jsonParams);
                    return ppc.InterfaceConfig(args.cConfig);
                });

            // Looks up a numeric result code through Functions; the returned text is whatever that
            // method produces.
            calls.Add("PPC_Error_Message_Debug", (string jsonParams) =>
                {
                    Ppc_Json_Error_Message_Debug args = new JavaScriptSerializer().Deserialize<Ppc_Json_Error_Message_Debug>(jsonParams);
                    return ppc.Error_Message_Debug(args.dwResult);
                });

            calls.Add("PPC_GetKeyMap", (string jsonParams) =>
                {
                    return ppc.GetKeyMap();
                });

            // GetKeyMap takes no argument, while KeyMapGet filters by eType and ePurpose; they are
            // separate entries.
            calls.Add("PPC_KeyMapGet", (string jsonParams) =>
                {
                    Ppc_Json_KeyMapGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_KeyMapGet>(jsonParams);
                    return ppc.KeyMapGet(args.eType, args.ePurpose);
                });

            calls.Add("PPC_GetKeyKSN", (string jsonParams) =>
                {
                    Ppc_Json_GetKeyKSN args = new JavaScriptSerializer().Deserialize<Ppc_Json_GetKeyKSN>(jsonParams);
                    return ppc.GetKeyKSN(args.bType, args.bIndex);
                });

            // Twenty-nine fields are forwarded by position. They are the fifteen StartPINBlock
            // fields followed by the fourteen GetPINBlock fields, with the second-screen fields
            // carrying an A suffix in this parameter class.
            calls.Add("PPC_CapturePINBlock", (string jsonParams) =>
                {
                    Ppc_Json_CapturePINBlock args = new JavaScriptSerializer().Deserialize<Ppc_Json_CapturePINBlock>(jsonParams);
                    return ppc.CapturePINBlock(args.bPINMin, args.bPINMax, args.bClear, args.bAutoEnd, args.usTimeout, args.bScreenStyle, args.bPwdLine, args.bLine1, args.sMsgLine1, args.bLine2, args.sMsgLine2, args.bLine3, args.sMsgLine3, args.bLine4, args.sMsgLine4, args.bMode, args.bIndex, args.bKeyOpt, args.sEncWKey, args.bFormat, args.bPAD, args.bCN, args.sPAN, args.bTimeMsg, args.bScreenStyleA, args.bLine1A, args.sMsgLine1A, args.bLine2A, args.sMsgLine2A);
                });

            // Takes the first fifteen of the CapturePINBlock fields under the same names.
            calls.Add("PPC_StartPINBlock", (string jsonParams) =>
                {
                    Ppc_Json_StartPINBlock args = new JavaScriptSerializer().Deserialize<Ppc_Json_StartPINBlock>(jsonParams);
                    return ppc.StartPINBlock(args.bPINMin, args.bPINMax, args.bClear, args.bAutoEnd, args.usTimeout, args.bScreenStyle, args.bPwdLine, args.bLine1, args.sMsgLine1, args.bLine2, args.sMsgLine2, args.bLine3, args.sMsgLine3, args.bLine4, args.sMsgLine4);
                });

            // Takes the remaining fourteen fields; here the screen fields have no A suffix, unlike
            // in CapturePINBlock.
            calls.Add("PPC_GetPINBlock", (string jsonParams) =>
                {
                    Ppc_Json_GetPINBlock args = new JavaScriptSerializer().Deserialize<Ppc_Json_GetPINBlock>(jsonParams);
                    return ppc.GetPINBlock(args.bMode, args.bIndex, args.bKeyOpt, args.sEncWKey, args.bFormat, args.bPAD, args.bCN, args.sPAN, args.bTimeMsg, args.bScreenStyle, args.bLine1, args.sMsgLine1, args.bLine2, args.sMsgLine2);
                });

            // ClearPINBlock and StopPINBlock take no arguments and are separate keys.
            calls.Add("PPC_ClearPINBlock", (string jsonParams) =>
                {
                    return ppc.ClearPINBlock();
                });

            calls.Add("PPC_StopPINBlock", (string jsonParams) =>
                {
                    return ppc.StopPINBlock();
                });

            calls.Add("PPC_EMVDisplayString", (string jsonParams) =>
                {
                    Ppc_Json_EMVDisplayString args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMVDisplayString>(jsonParams);
                    return ppc.EMVDisplayString(args.sString);
                });

            // The action and the timestamp value are passed together in one call.
            calls.Add("PPC_EMVTimeStampConfig", (string jsonParams) =>
                {
                    Ppc_Json_EMVTimeStampConfig args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMVTimeStampConfig>(jsonParams);
                    return ppc.EMVTimeStampConfig(args.eAction, args.szTimeStampValue);
                });

            calls.Add("PPC_EMV_ModuleInfoGet", (string jsonParams) =>
                {
                    Ppc_Json_EMV_ModuleInfoGet args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMV_ModuleInfoGet>(jsonParams);
                    return ppc.EMV_ModuleInfoGet(args.eNetwork);
                });

            calls.Add("PPC_EMVGetPIN", (string jsonParams) =>
                {
                    Ppc_Json_EMVGetPIN args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMVGetPIN>(jsonParams);
                    return ppc.EMVGetPIN(args.bMode, args.bKeyIndex, args.sEncWKey, args.sPAN, args.bPINMin, args.bPINMax, args.sMsgLine1, args.sMsgLine2);
                });

            // StartGetEMVCard_NB and RestartGetEMVCard_NB bind to separate classes that share the
            // same field names, passed in the same order.
            calls.Add("PPC_StartGetEMVCard_NB", (string jsonParams) =>
                {
                    Ppc_Json_StartGetEMVCard_NB args = new JavaScriptSerializer().Deserialize<Ppc_Json_StartGetEMVCard_NB>(jsonParams);
                    return ppc.StartGetEMVCard_NB(args.bTimeout, args.bNetworkType, args.bAppType, args.sIniAmount, args.sDate, args.sHour, args.sTimeStamp);
                });

            calls.Add("PPC_GetEMVCard_NB", (string jsonParams) =>
                {
                    return ppc.GetEMVCard_NB();
                });

            calls.Add("PPC_RestartGetEMVCard_NB", (string jsonParams) =>
                {
                    Ppc_Json_RestartGetEMVCard_NB args = new JavaScriptSerializer().Deserialize<Ppc_Json_RestartGetEMVCard_NB>(jsonParams);
                    return ppc.RestartGetEMVCard_NB(args.bTimeout, args.bNetworkType, args.bAppType, args.sIniAmount, args.sDate, args.sHour, args.sTimeStamp);
                });

            // This class names its network field bNetwork, not bNetworkType as the _NB entries do,
            // so the JSON property name differs between these calls.
            calls.Add("PPC_GetEMVCard", (string jsonParams) =>
                {
                    Ppc_Json_GetEMVCard args = new JavaScriptSerializer().Deserialize<Ppc_Json_GetEMVCard>(jsonParams);
                    return ppc.GetEMVCard(args.bTimeout, args.bNetwork, args.bAppType, args.sIniAmount, args.sDate, args.sHour, args.sTimeStamp);
                });

            // Seventeen fields are forwarded by position. The amounts and limits travel as
            // strings, so nothing here parses or checks them as numbers.
            calls.Add("PPC_CheckEMVCard", (string jsonParams) =>
                {
                    Ppc_Json_CheckEMVCard args = new JavaScriptSerializer().Deserialize<Ppc_Json_CheckEMVCard>(jsonParams);
                    return ppc.CheckEMVCard(args.bTimeout, args.sFinalAmount, args.sCashBackAmount, args.bExceptList, args.bAlwaysOnline, args.bPINReq, args.bEncMode, args.bIndex, args.sEncWK, args.bEMVRisk, args.sFloorLimit, args.bTargetPerc, args.sThresValue, args.bMaxTargetPerc, args.sAcquirerParam, args.sInTags, args.sOptTags);
                });

            // sRecvData and sInTags are passed through as strings, with no parsing here.
            calls.Add("PPC_FinishEMVCard", (string jsonParams) =>
                {
                    Ppc_Json_FinishEMVCard args = new JavaScriptSerializer().Deserialize<Ppc_Json_FinishEMVCard>(jsonParams);
                    return ppc.FinishEMVCard(args.bHostComm, args.bGradeIssuer, args.bAuthRespCode, args.sRecvData, args.sInTags);
                });

            // Both the timeout and the message come from the JSON; a missing message arrives as
            // null.
            calls.Add("PPC_RemoveCard", (string jsonParams) =>
                {
                    Ppc_Json_RemoveCard args = new JavaScriptSerializer().Deserialize<Ppc_Json_RemoveCard>(jsonParams);
                    return ppc.RemoveCard(args.bTimeout, args.sMessage);
                });

            calls.Add("PPC_CancelEMVTask", (string jsonParams) =>
                {
                    return ppc.CancelEMVTask();
                });

            // Start, Finish and Stop are independent entries with no state kept in this class, the
            // same as the other three-step groups.
            calls.Add("PPC_ChangeEMVCardPasswordStart", (string jsonParams) =>
                {
                    Ppc_Json_ChangeEMVCardPasswordStart args = new JavaScriptSerializer().Deserialize<Ppc_Json_ChangeEMVCardPasswordStart>(jsonParams);
                    return ppc.ChangeEMVCardPasswordStart(args.sAppAID, args.sTagList);
                });

            calls.Add("PPC_ChangeEMVCardPasswordFinish", (string jsonParams) =>
                {
                    Ppc_Json_ChangeEMVCardPasswordFinish args = new JavaScriptSerializer().Deserialize<Ppc_Json_ChangeEMVCardPasswordFinish>(jsonParams);
                    return ppc.ChangeEMVCardPasswordFinish(args.uiFlags, args.sNewEncPIN, args.sUnblockMAC);
                });

            calls.Add("PPC_ChangeEMVCardPasswordStop", (string jsonParams) =>
                {
                    return ppc.ChangeEMVCardPasswordStop();
                });

            // SetEMVTableFile passes a path, while EMVTableLoad_Buffer below passes the three
            // table contents directly in the JSON.
            calls.Add("PPC_SetEMVTableFile", (string jsonParams) =>
                {
                    Ppc_Json_SetEMVTableFile args = new JavaScriptSerializer().Deserialize<Ppc_Json_SetEMVTableFile>(jsonParams);
                    return ppc.SetEMVTableFile(args.sPath);
                });

            calls.Add("PPC_EMVTableLoad_Buffer", (string jsonParams) =>
                {
                    Ppc_Json_EMVTableLoad_Buffer args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMVTableLoad_Buffer>(jsonParams);
                    return ppc.EMVTableLoad_Buffer(args.sNetwork, args.sTimeStamp, args.pabTableDataAID, args.pabTableDataPBK, args.pabTableDataREV);
                });

            // Key type, index and encrypted working key are forwarded together with the data, in
            // that order.
            calls.Add("PPC_EMVEncryptBuffer", (string jsonParams) =>
                {
                    Ppc_Json_EMVEncryptBuffer args = new JavaScriptSerializer().Deserialize<Ppc_Json_EMVEncryptBuffer>(jsonParams);
                    return ppc.EMVEncryptBuffer(args.bKeyType, args.bIndex, args.sEncWKey, args.sData);
                });

            // Each length travels as its own field next to its data (usModLen with bpMod, usExpLen
            // with bpExp); no check here makes them agree.
            calls.Add("PPC_OWNER_ModeEnable", (string jsonParams) =>
                {
                    Ppc_Json_OWNER_ModeEnable args = new JavaScriptSerializer().Deserialize<Ppc_Json_OWNER_ModeEnable>(jsonParams);
                    return ppc.OWNER_ModeEnable(args.usIdx, args.usModLen, args.bpMod, args.usExpLen, args.bpExp);
                });

            calls.Add("PPC_OWNER_ChallengeGet", (string jsonParams) =>
                {
                    return ppc.OWNER_ChallengeGet();
                });

            // As with OWNER_ModeEnable, the certificate length is a separate field from the
            // certificate data.
            calls.Add("PPC_OWNER_Activate", (string jsonParams) =>
                {
                    Ppc_Json_OWNER_Activate args = new JavaScriptSerializer().Deserialize<Ppc_Json_OWNER_Activate>(jsonParams);
                    return ppc.OWNER_Activate(args.usCertLen, args.bpCert);
                });

            // dwDataLen is forwarded separately from sData, with no check that the two match.
            calls.Add("PPC_EncryptData", (string jsonParams) =>
                {
                    Ppc_Json_EncryptData args = new JavaScriptSerializer().Deserialize<Ppc_Json_EncryptData>(jsonParams);
                    return ppc.EncryptData(args.bKeyType, args.bIndex, args.sEncWKey, args.bEncMode, args.dwDataLen, args.sData);
                });

            // Start takes all eight options; Get and Stop below take none, and nothing here tracks
            // whether a start happened.
            calls.Add("PPC_CARD_Tracks_Encrypted_Start", (string jsonParams) =>
                {
                    Ppc_Json_CARD_Tracks_Encrypted_Start args = new JavaScriptSerializer().Deserialize<Ppc_Json_CARD_Tracks_Encrypted_Start>(jsonParams);
                    return ppc.CARD_Tracks_Encrypted_Start(args.usTimeout, args.bCardOption, args.bAlgorithm, args.bMode, args.bPAD, args.bIndex, args.bKeyOpt, args.sEncWKey);
                });

            calls.Add("PPC_CARD_Tracks_Encrypted_Get", (string jsonParams) =>
                {
                    return ppc.CARD_Tracks_Encrypted_Get();
                });

            calls.Add("PPC_CARD_Tracks_Encrypted_Stop", (string jsonParams) =>
                {
                    return ppc.CARD_Tracks_Encrypted_Stop();
                });

            // The decryption entries take key values as string fields in the JSON, with no bIndex
            // field like the encryption entries above.
            calls.Add("PPC_Decrypt_PINBlock_ANSI0", (string jsonParams) =>
                {
                    Ppc_Json_Decrypt_PINBlock_ANSI0 args = new JavaScriptSerializer().Deserialize<Ppc_Json_Decrypt_PINBlock_ANSI0>(jsonParams);
                    return ppc.Decrypt_PINBlock_ANSI0(args.sPAN, args.sPINBlock, args.sEncWorkingKey, args.sMasterKey);
                });

            // bKeyType sits between the PIN block and the KSN in this argument order, following
            // the Functions signature.
            calls.Add("PPC_Decrypt_PINBlock_DUKPT", (string jsonParams) =>
                {
                    Ppc_Json_Decrypt_PINBlock_DUKPT args = new JavaScriptSerializer().Deserialize<Ppc_Json_Decrypt_PINBlock_DUKPT>(jsonParams);
                    return ppc.Decrypt_PINBlock_DUKPT(args.sPAN, args.sPINBlock, args.bKeyType, args.sKSN, args.sBDK);
                });

            // The three track strings are passed last, and any of them may arrive as null if
            // absent from the JSON.
            calls.Add("PPC_Decrypt_MSR_ANSI0", (string jsonParams) =>
                {
                    Ppc_Json_Decrypt_MSR_ANSI0 args = new JavaScriptSerializer().Deserialize<Ppc_Json_Decrypt_MSR_ANSI0>(jsonParams);
                    return ppc.Decrypt_MSR_ANSI0(args.bMode, args.sEncWorkingKey, args.sMasterKey, args.sTrack1, args.sTrack2, args.sTrack3);
                });
        }
    }
}
