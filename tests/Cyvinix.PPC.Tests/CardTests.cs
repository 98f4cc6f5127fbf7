/*
 * Drives the pinpad's smart-card, EMV sale, card-password and Mifare functions through the shared
 * JSON call helpers, checking both their answers and their result codes. A card is present only
 * while PPC_STUB_TRACK2 or PPC_STUB_MIFARE is set, so each test sets it before the call that needs
 * a card and leaves it unset to get 4. Tables loaded by LoadTables must be in place before a sale.
 * The EMV and password-change tests check that each step called out of its order answers 5.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cyvinix.PPC.Tests
{
    public class CardTests : PinpadTest
    {
        /// <summary>
        /// The PAN before '=' and the expiry 2502 after it are what the tag answers below are built
        /// from.
        /// </summary>
        const string Track2 = "4012345678909=2502101";

        /// <summary>
        /// Loads two AIDs separated by ';' along with a timestamp that later reads return;
        /// asserting 0 here stops a test whose load failed.
        /// </summary>
        static void LoadTables() =>
            Assert.Equal(0, Result(Call("PPC_EMVTableLoad_Buffer", new { sTimeStamp = "2026121301", pabTableDataAID = "A0000000031010;A0000000041010" })));

        static JObject Sale(string amount) =>
            Call("PPC_GetEMVCard", new { sIniAmount = amount });

        [Fact]
        public void SmartCardAnswersSelectAndItsTags()
        {
            // With no PPC_STUB_TRACK2 set there is no card, so the check answers 4.
            Assert.Equal(4, Result(Call("PPC_CheckSMC")));
            Set("PPC_STUB_TRACK2", Track2);
            Assert.Equal("9000", (string)Call("PPC_SendSMCDataCmd", new { sCmd = "00A404000E315041592E5359532E4444463031" })["sResponse"]);
            Assert.Equal("6D00", (string)Call("PPC_SendSMCDataCmd", new { sCmd = "80CA9F17" })["sResponse"]);
            // A command cut short after its first two bytes is refused with 3 instead of getting a
            // status word.
            Assert.Equal(3, Result(Call("PPC_SendSMCDataCmd", new { sCmd = "00A4" })));
            // Tag 9F26 has no data and is left out of the answer. 5F24 is built from the expiry
            // 2502 as 250228, the last day of that month, and 5A is the 13-digit PAN padded with F
            // to 7 bytes.
            Assert.Equal("5A074012345678909F5F2403250228", (string)Call("PPC_SMC_EMV_TagsGet", new { szTags = "5A9F265F24" })["szTagsData"]);
            // Tag 57 carries track 2 with '=' written as D and an F pad: 21 digits plus the pad
            // make 11 bytes, so the length 0B goes right after the tag.
            Assert.Equal("574012345678909D2502101F".Insert(2, "0B"), (string)Call("PPC_SMC_EMV_TagsGet", new { szTags = "57" })["szTagsData"]);
        }

        [Fact]
        public void TablesAreListedWithTheirTimeStamp()
        {
            LoadTables();
            Assert.Equal("A0000000031010;A0000000041010", (string)Call("PPC_SMC_EMV_AIDGet")["szAIDList"]);
            Assert.Equal("2026121301", (string)Call("PPC_EMVTimeStampConfig", new { eAction = 0 })["szTimeStamp"]);
            Assert.Equal("timestamp=2026121301;aids=2", (string)Call("PPC_EMV_ModuleInfoGet")["sModuleInfo"]);
            // A table path that does not exist is refused with 3.
            Assert.Equal(3, Result(Call("PPC_SetEMVTableFile", new { sPath = "/nonexistent/tables" })));
        }

        [Fact]
        public void SaleIsApprovedOrDeclined()
        {
            Set("PPC_STUB_TRACK2", Track2);
            LoadTables();
            // Runs one sale approved with host code 0 and a second declined with 5, so a finished
            // sale must let the next one start.
            foreach (int response in new[] { 0, 5 })
            {
                // Tag 9F02 holds the amount as 12 BCD digits after the length 06, so 1500 becomes
                // 000000001500.
                Assert.EndsWith("9F0206000000001500", (string)Sale("1500")["sOutput"]);
                // Check answers with the amount, 9F03 holding the cash-back amount of 0, and 9F27
                // set to 80.
                Assert.Equal("9F0206000000001500" + "9F0306000000000000" + "9F270180",
                    (string)Call("PPC_CheckEMVCard", new { sFinalAmount = "1500", sCashBackAmount = "0" })["sOutput"]);
                // Host code 0 turns 9F27 into 40, and 5 turns it into 00.
                Assert.Equal(response == 0 ? "9F270140" : "9F270100",
                    (string)Call("PPC_FinishEMVCard", new { bHostComm = 0, bAuthRespCode = response })["sOutput"]);
            }
        }

        [Fact]
        public void EmvStepsRunInOrder()
        {
            Set("PPC_STUB_TRACK2", Track2);
            // A sale before any tables are loaded is out of order.
            Assert.Equal(5, Result(Sale("1500")));
            LoadTables();
            Assert.Equal(5, Result(Call("PPC_CheckEMVCard", new { sFinalAmount = "1500", sCashBackAmount = "0" })));
            Assert.Equal(5, Result(Call("PPC_FinishEMVCard")));
            Assert.Equal(5, Result(Call("PPC_GetEMVCard_NB")));
            Call("PPC_StartGetEMVCard_NB", new { sIniAmount = "1500" });
            // Restart replaces the amount of the pending read, so the next get reports 2500 rather
            // than 1500.
            Call("PPC_RestartGetEMVCard_NB", new { sIniAmount = "2500" });
            Assert.EndsWith("9F0206000000002500", (string)Call("PPC_GetEMVCard_NB")["sOutput"]);
            Call("PPC_CancelEMVTask");
            // After a cancel there is no pending read left to get.
            Assert.Equal(5, Result(Call("PPC_GetEMVCard_NB")));
            Set("PPC_STUB_TRACK2", null);
            // Tables are loaded but there is no card, so the answer is 4 rather than 5.
            Assert.Equal(4, Result(Sale("1500")));
        }

        [Fact]
        public void CardPasswordChangeRunsInOrder()
        {
            Set("PPC_STUB_TRACK2", Track2);
            // Stop before any start is out of order.
            Assert.Equal(5, Result(Call("PPC_ChangeEMVCardPasswordStop")));
            Assert.Equal("5A074012345678909F", (string)Call("PPC_ChangeEMVCardPasswordStart", new { sTagList = "5A" })["sOutput"]);
            // Finish without a new encrypted PIN is refused with 3 but leaves the change open, so
            // the next finish still succeeds.
            Assert.Equal(3, Result(Call("PPC_ChangeEMVCardPasswordFinish")));
            Assert.Equal("9000", (string)Call("PPC_ChangeEMVCardPasswordFinish", new { sNewEncPIN = "1AAED8AB5E176874" })["sOutput"]);
            // A successful finish closes the change, so repeating it is out of order.
            Assert.Equal(5, Result(Call("PPC_ChangeEMVCardPasswordFinish", new { sNewEncPIN = "1AAED8AB5E176874" })));
        }

        [Fact]
        public void MifareNeedsTheSectorOpenedWithItsKey()
        {
            // No PPC_STUB_MIFARE serial means no card in the field.
            Assert.Equal(4, Result(Call("PPC_MF_Activate")));
            Set("PPC_STUB_MIFARE", "04A1B2C3");
            Assert.Equal("04A1B2C3", (string)Call("PPC_MF_Activate")["szSerialNumber"]);
            // Reading before the sector is authenticated answers 6, and so does authenticating
            // with a wrong key.
            Assert.Equal(6, Result(Call("PPC_MF_DataRead", new { usBlockAddress = 4, dwDataLen = 16 })));
            Assert.Equal(6, Result(Call("PPC_MF_Authenticate", new { usBlockAddress = 4, szKey = "A0A1A2A3A4A5", szSerialNumber = "04A1B2C3" })));
            Assert.Equal(0, Result(Call("PPC_MF_Authenticate", new { usBlockAddress = 4, szKey = "FFFFFFFFFFFF", szSerialNumber = "04A1B2C3" })));
            // Block 5 is written in value-block form: 10 little-endian, its inverse, 10 again,
            // then the address byte pattern.
            Assert.Equal(0, Result(Call("PPC_MF_DataWrite", new { usBlockAddress = 5, dwDataLen = 16, szData = "0A000000F5FFFFFF0A00000005FA05FA" })));
            Assert.Equal("0A000000F5FFFFFF0A00000005FA05FA", (string)Call("PPC_MF_DataRead", new { usBlockAddress = 5, dwDataLen = 16 })["szData"]);
            // Reading 9 bytes from byte 8 would run past the 16-byte block.
            Assert.Equal(3, Result(Call("PPC_MF_DataRead", new { usBlockAddress = 5, bBlockByte = 8, dwDataLen = 9 })));
            // A length of 4 with only two bytes of data is refused.
            Assert.Equal(3, Result(Call("PPC_MF_DataWrite", new { usBlockAddress = 5, dwDataLen = 4, szData = "0A00" })));
            // Adds 5 to the value 10 held in block 5 and stores the sum in block 6, which reads
            // back as 15 little-endian.
            Assert.Equal(0, Result(Call("PPC_MF_ValueCommand", new { usBlockOrigin = 5, usBlockDestination = 6, cOperation = "+", iValue = 5 })));
            Assert.Equal("0F000000", (string)Call("PPC_MF_DataRead", new { usBlockAddress = 6, dwDataLen = 4 })["szData"]);
            // Block 7 is the sector trailer, so the new keys show in the config of block 4, which
            // shares its sector.
            Assert.Equal(0, Result(Call("PPC_MF_KeyChange", new { usBlockAddress = 7, szKeyA = "A0A1A2A3A4A5", szKeyB = "B0B1B2B3B4B5" })));
            Assert.Equal("B0B1B2B3B4B5", (string)Call("PPC_MF_BlockConfigGet", new { usBlockAddress = 4 })["szKeyB"]);
            // cType 1 authenticates with key B, which is now the new one.
            Assert.Equal(0, Result(Call("PPC_MF_Authenticate", new { usBlockAddress = 4, cType = 1, szKey = "B0B1B2B3B4B5", szSerialNumber = "04A1B2C3" })));
        }
    }
}
