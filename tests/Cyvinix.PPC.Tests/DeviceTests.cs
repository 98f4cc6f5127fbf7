/*
 * Checks the pinpad's device-level functions through the shared call helpers: mode and status
 * flags, serial and firmware info, display limits, keyboard input, magnetic reads and Bluetooth
 * settings. Input the pinpad cannot sense, such as keys, tracks and the serial number, comes from
 * PPC_STUB_ variables set just before the call. Out-of-range parameters answer 3, a card or key
 * that is not there answers 4, and calls made out of start-get-stop order answer 5.
 */
using Xunit;

namespace Cyvinix.PPC.Tests
{
    public class DeviceTests : PinpadTest
    {
        [Fact]
        public void StatusShowsWhatWasSetUntilPowerReset()
        {
            // Each setting below shows up as one field of the status string.
            Call("PPC_SelStdPerfMode", new { bMode = 2 });
            Call("PPC_LCDBacklight", new { bOnOff = 1 });
            Call("PPC_SetLED", new { bOnOff = 1 });
            Call("PPC_InterfaceConfig", new { cConfig = 'U' });
            Call("PPC_LockDown", new { sMessage = "Closed" });
            Assert.Equal(2, (int)Call("PPC_OperationMode_Get")["bMode"]);
            // Field order is mode, interface letter, backlight, LED, lock and owner; owner stays 0
            // because owner mode was never enabled.
            Assert.Equal("mode=2;interface=U;backlight=1;led=1;locked=1;owner=0", (string)Call("PPC_SYS_StatusGet")["sStatus"]);
            // A power reset sets every field back to 0, including the interface.
            Call("PPC_PowerReset");
            Assert.Equal("mode=0;interface=0;backlight=0;led=0;locked=0;owner=0", (string)Call("PPC_SYS_StatusGet")["sStatus"]);
        }

        [Fact]
        public void DeviceInformation()
        {
            Set("PPC_STUB_SERIAL", "SN0042");
            Assert.Equal("SN0042", (string)Call("PPC_GetSerialNumber")["sSerialNumber"]);
            Assert.Equal(0, Result(Call("PPC_FWInfoGet", new { eModule = 1 })));
            // Module 1 is accepted, while 2 is refused.
            Assert.Equal(3, Result(Call("PPC_FWInfoGet", new { eModule = 2 })));
            // Only the shape is checked, twelve digits, since the clock value varies.
            Assert.Matches("^[0-9]{12}$", (string)Call("PPC_RTCGet", new { eRTC = 0 })["sRTC"]);
        }

        [Fact]
        public void DisplayRefusesLinesItemsAndImageSizesOutOfRange()
        {
            Assert.Equal(0, Result(Call("PPC_DisplayString", new { bLine = 4, sString = "Hello" })));
            Assert.Equal(3, Result(Call("PPC_DisplayString", new { bLine = 9, sString = "Hello" })));
            Assert.Equal(3, Result(Call("PPC_DisplayRotating", new { bNumItems = 9 })));
            Assert.Equal(0, Result(Call("PPC_IMG_Display", new { pabImage = new[] { 1, 2, 3 }, usImageSize = 3 })));
            // usImageSize must fit the image: three bytes are given but 128 are declared.
            Assert.Equal(3, Result(Call("PPC_IMG_Display", new { pabImage = new[] { 1, 2, 3 }, usImageSize = 128 })));
        }

        [Fact]
        public void MenuChoiceComesFromTheKeys()
        {
            var menu = new { sTitle = "Pay with", bNumItems = 3, sItem1 = "Debit", sItem2 = "Credit", sItem3 = "Cash" };
            // PPC_STUB_KEYS is unset, so no key arrives.
            Assert.Equal(4, Result(Call("PPC_IntelligentMenuGen", menu)));
            Set("PPC_STUB_KEYS", "2");
            Assert.Equal(2, (int)Call("PPC_IntelligentMenuGen", menu)["bSelection"]);
            // The key comes back as its character code, and the same "2" still answers this read,
            // so reading does not use the key up.
            Assert.Equal('2', (int)Call("PPC_RequestKBDEntry", new { bTimeout = 5 })["bKey"]);
            Set("PPC_STUB_KEYS", "4");
            // Key 4 is outside the three menu items.
            Assert.Equal(3, Result(Call("PPC_IntelligentMenuGen", menu)));
        }

        [Fact]
        public void MagneticCardIsReadOnlyWhenPresented()
        {
            Assert.Equal(4, Result(Call("PPC_ReadMagCard", new { bTimeout = 5 })));
            Set("PPC_STUB_TRACK1", "B4012345678909^DOE/JOHN^2512");
            Set("PPC_STUB_TRACK2", "4012345678909=2512");
            var card = Call("PPC_ReadMagCard", new { bTimeout = 5 });
            Assert.Equal("B4012345678909^DOE/JOHN^2512", (string)card["sTrack1"]);
            Assert.Equal("4012345678909=2512", (string)card["sTrack2"]);
        }

        /// <summary>
        /// Both prefixes follow the same _Start, _Get and _Stop pattern, so one body tests both.
        /// </summary>
        [Theory]
        [InlineData("PPC_ReadMagCard")]
        [InlineData("PPC_MSC_Read")]
        public void StartGetStopRunInOrder(string triple)
        {
            Set("PPC_STUB_TRACK2", "4012345678909=2512");
            // Get before Start is out of order.
            Assert.Equal(5, Result(Call(triple + "_Get")));
            Assert.Equal(0, Result(Call(triple + "_Start")));
            Assert.Equal("4012345678909=2512", (string)Call(triple + "_Get")["sTrack2"]);
            Assert.Equal(0, Result(Call(triple + "_Stop")));
            // The first Stop ended the read, so a second one is out of order.
            Assert.Equal(5, Result(Call(triple + "_Stop")));
        }

        [Fact]
        public void BluetoothKeepsWhatIsSet()
        {
            Assert.Equal(0, Result(Call("PPC_BT_InformationSet", new { cSourceInfo = 'L', cTypeInfo = 'N', bpValue = "Counter 1" })));
            Assert.Equal("Counter 1", (string)Call("PPC_BT_InformationGet", new { cSourceInfo = 'L', cTypeInfo = 'N' })["bpValue"]);
            Assert.Equal("Counter 1", (string)Call("PPC_BT_PairListManagement", new { cTypeInfo = 'L' })["sPairList"]);
            // 'X' is not a pair-list action.
            Assert.Equal(3, Result(Call("PPC_BT_PairListManagement", new { cTypeInfo = 'X' })));
            Call("PPC_BT_PairListManagement", new { cTypeInfo = 'C' });
            // Clearing drops the stored name, and getting a value that is not there answers 3, not
            // 4.
            Assert.Equal(3, Result(Call("PPC_BT_InformationGet", new { cSourceInfo = 'L', cTypeInfo = 'N' })));
        }
    }
}
