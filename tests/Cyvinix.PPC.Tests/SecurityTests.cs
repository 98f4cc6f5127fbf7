/*
 * Checks PIN capture, DUKPT, data and track encryption, and owner mode, using the platform's
 * TripleDES to build and check values and feeding blocks back through the decrypt functions. The
 * master key and the typed keys are set in the constructor, which runs after the base one has
 * cleared every PPC_STUB_ variable. The working key is only ever sent encrypted, as EncWKey, so
 * results come out right only if the pinpad recovers it under the PPC_STUB_MASTERKEY key.
 */
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using Xunit;

namespace Cyvinix.PPC.Tests
{
    public class SecurityTests : PinpadTest
    {
        /// <summary>
        /// Both keys are 16 bytes, so TripleDES uses them as two-key keys.
        /// </summary>
        const string MasterKey = "0123456789ABCDEFFEDCBA9876543210";
        const string WorkingKey = "89ABCDEF0123456776543210FEDCBA98";
        const string Pan = "4012345678909";

        /// <summary>The working key encrypted under the master key, as the host would send it.</summary>
        static readonly string EncWKey = Hex(Tdes(MasterKey, Bytes(WorkingKey), true, CipherMode.ECB));

        /// <summary>
        /// Bytes and Hex convert between the hex strings the API uses and byte arrays.
        /// </summary>
        static byte[] Bytes(string hex) => SoapHexBinary.Parse(hex).Value;

        static string Hex(byte[] bytes) => new SoapHexBinary(bytes).ToString();

        static byte[] Tdes(string key, byte[] data, bool encrypt, CipherMode mode)
        {
            using (TripleDES tdes = TripleDES.Create())
            {
                tdes.Key = Bytes(key);
                tdes.IV = new byte[8];
                tdes.Mode = mode;
                // With no padding, the data must be a whole number of 8-byte blocks; the IV
                // matters only in CBC mode.
                tdes.Padding = PaddingMode.None;
                using (ICryptoTransform transform = encrypt ? tdes.CreateEncryptor() : tdes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        public SecurityTests()
        {
            Set("PPC_STUB_MASTERKEY", MasterKey);
            // The keys typed are the PIN 1234 followed by E, and the decrypt checks expect 1234
            // back.
            Set("PPC_STUB_KEYS", "1234E");
        }

        [Fact]
        public void PinUnderTheWorkingKeyDecryptsToThePinTyped()
        {
            // Getting a block before StartPINBlock is out of order.
            Assert.Equal(5, Result(Call("PPC_GetPINBlock", new { bMode = 0, sEncWKey = EncWKey, sPAN = Pan })));
            Call("PPC_StartPINBlock", new { bPINMin = 4, bPINMax = 12, sMsgLine1 = "PIN?" });
            string block = (string)Call("PPC_GetPINBlock", new { bMode = 0, sEncWKey = EncWKey, sPAN = Pan })["sPINBlock"];
            // One capture call gives the same block as start followed by get, for the same PIN,
            // PAN and key.
            Assert.Equal(block, (string)Call("PPC_CapturePINBlock", new { bPINMin = 4, bPINMax = 12, bMode = 0, sEncWKey = EncWKey, sPAN = Pan })["sPINBlock"]);
            Assert.Equal("1234", (string)Call("PPC_Decrypt_PINBlock_ANSI0", new { sPAN = Pan, sPINBlock = block, sEncWorkingKey = EncWKey, sMasterKey = MasterKey })["sPIN"]);
            // A minimum of 5 digits rejects the 4-digit PIN.
            Assert.Equal(3, Result(Call("PPC_CapturePINBlock", new { bPINMin = 5, bPINMax = 12, bMode = 0, sEncWKey = EncWKey, sPAN = Pan })));
        }

        [Fact]
        public void DukptGivesTheKnownBlockAndMovesTheCounter()
        {
            // No BDK or KSN is set yet, so there is no key to report.
            Assert.Equal(6, Result(Call("PPC_GetKeyKSN", new { bType = 1 })));
            Set("PPC_STUB_BDK", "0123456789ABCDEFFEDCBA9876543210");
            Set("PPC_STUB_KSN", "FFFF9876543210E00001");
            var first = Call("PPC_EMVGetPIN", new { bMode = 1, sPAN = Pan, bPINMin = 4, bPINMax = 12 });
            Assert.Equal("1B9C1845EB993A7A", (string)first["sPINBlock"]);
            Assert.Equal("FFFF9876543210E00001", (string)first["sKSN"]);
            // The block was made with the KSN as given, and the counter then moved on by one, so
            // the KSN now ends in 00002.
            Assert.Equal("FFFF9876543210E00002", (string)Call("PPC_GetKeyKSN", new { bType = 1 })["sKSN"]);
            // The key map reports the advanced KSN.
            Assert.Equal("master=08D7B4;dukpt=FFFF9876543210E00002", (string)Call("PPC_GetKeyMap")["sKeyMap"]);
            // Decrypting with the first KSN and the BDK recovers the PIN that was typed.
            Assert.Equal("1234", (string)Call("PPC_Decrypt_PINBlock_DUKPT",
                new { sPAN = Pan, sPINBlock = "1B9C1845EB993A7A", sKSN = "FFFF9876543210E00001", sBDK = "0123456789ABCDEFFEDCBA9876543210" })["sPIN"]);
        }

        [Fact]
        public void DataIsEncryptedUnderTheWorkingKey()
        {
            const string data = "00112233445566778899AABBCCDDEEFF";
            string ecb = (string)Call("PPC_EncryptData", new { bEncMode = 0, sEncWKey = EncWKey, dwDataLen = 16, sData = data })["sEncData"];
            string cbc = (string)Call("PPC_EncryptData", new { bEncMode = 1, sEncWKey = EncWKey, dwDataLen = 16, sData = data })["sEncData"];
            // Decrypting locally with the clear working key shows the pinpad used it: ECB and CBC
            // both give the data back, while the two ciphertexts differ.
            Assert.Equal(data, Hex(Tdes(WorkingKey, Bytes(ecb), false, CipherMode.ECB)));
            Assert.Equal(data, Hex(Tdes(WorkingKey, Bytes(cbc), false, CipherMode.CBC)));
            Assert.NotEqual(ecb, cbc);
            // The EMV buffer call encrypts the same way as mode 0.
            Assert.Equal(ecb, (string)Call("PPC_EMVEncryptBuffer", new { sEncWKey = EncWKey, sData = data })["sEncData"]);
            // Declares 8 bytes while 16 are given, with bEncMode left out.
            Assert.Equal(3, Result(Call("PPC_EncryptData", new { sEncWKey = EncWKey, dwDataLen = 8, sData = data })));
        }

        [Fact]
        public void EncryptedTracksDecryptToTheCard()
        {
            Set("PPC_STUB_TRACK1", "B4012345678909^DOE/JOHN^2512");
            Set("PPC_STUB_TRACK2", "4012345678909=2512");
            // Get before Start is out of order.
            Assert.Equal(5, Result(Call("PPC_CARD_Tracks_Encrypted_Get")));
            Call("PPC_CARD_Tracks_Encrypted_Start", new { sEncWKey = EncWKey });
            var tracks = Call("PPC_CARD_Tracks_Encrypted_Get");
            var clear = Call("PPC_Decrypt_MSR_ANSI0", new { bMode = 0, sEncWorkingKey = EncWKey, sMasterKey = MasterKey,
                sTrack1 = (string)tracks["sTrack1"], sTrack2 = (string)tracks["sTrack2"], sTrack3 = (string)tracks["sTrack3"] });
            Assert.Equal("B4012345678909^DOE/JOHN^2512", (string)clear["sTrack1"]);
            Assert.Equal("4012345678909=2512", (string)clear["sTrack2"]);
            // Track 3 was never set, so it decrypts to empty.
            Assert.Equal("", (string)clear["sTrack3"]);
        }

        [Fact]
        public void OwnerModeRunsInOrder()
        {
            Assert.Equal(5, Result(Call("PPC_OWNER_ChallengeGet")));
            // usModLen 4 does not match the 3-byte modulus.
            Assert.Equal(3, Result(Call("PPC_OWNER_ModeEnable", new { usModLen = 4, bpMod = "C0FFEE", usExpLen = 3, bpExp = "010001" })));
            Assert.Equal(0, Result(Call("PPC_OWNER_ModeEnable", new { usModLen = 3, bpMod = "C0FFEE", usExpLen = 3, bpExp = "010001" })));
            // Activate needs a challenge first.
            Assert.Equal(5, Result(Call("PPC_OWNER_Activate", new { usCertLen = 2, bpCert = "CAFE" })));
            Assert.Matches("^[0-9A-F]{16}$", (string)Call("PPC_OWNER_ChallengeGet")["sChallenge"]);
            Assert.Equal(0, Result(Call("PPC_OWNER_Activate", new { usCertLen = 2, bpCert = "CAFE" })));
            // The owner flag is the last field of the status string.
            Assert.EndsWith("owner=1", (string)Call("PPC_SYS_StatusGet")["sStatus"]);
        }
    }
}
