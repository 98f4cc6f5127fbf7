/*
 * Checks how the in-process Interface answers unknown names and bad JSON, and that functions run
 * only on the pinpad's port while that port is held.
 */
using Xunit;

namespace Cyvinix.PPC.Tests
{
    public class InterfaceTests : PinpadTest
    {
        [Fact]
        public void UnknownFunctionIsReported()
        {
            Assert.Equal("{\"error\": \"Unknown function\"}", Api.Call("PPC_Nothing", "{}"));
            // Names match case-sensitively, so a lowercase name is unknown.
            Assert.Equal("{\"error\": \"Unknown function\"}", Api.Call("ppc_findport", "{}"));
        }

        [Fact]
        public void MalformedJsonIsReportedAsAnError()
        {
            Assert.StartsWith("{\"error\":\"", Api.Call("PPC_FindPort", "not json"));
        }

        [Fact]
        public void PortThatIsNotThePinpadsIsRefused()
        {
            // COM9 is not the PPC_STUB_PORT value.
            Assert.Equal(2, Result(Call("PPC_OpenSerial", new { pbPort = "COM9" })));
            Set("PPC_STUB_PORT", null);
            // With PPC_STUB_PORT unset no port belongs to the pinpad, so even COM3 is refused.
            Assert.Equal(2, Result(Call("PPC_FindPort", new { bType = 0 })));
            Assert.Equal(2, Result(Call("PP_TookCandle", new { pbPort = Port })));
        }

        [Fact]
        public void CallsNeedTheHeldPort()
        {
            // Releases the held port, so AliveTest answers 1 until the port is taken again.
            Assert.Equal(0, Result(Call("PP_PutCandle")));
            Assert.Equal(1, Result(Call("PPC_AliveTest")));
            Assert.Equal(0, Result(Call("PP_TookCandle", new { pbPort = Port })));
            Assert.Equal(0, Result(Call("PPC_AliveTest")));
        }
    }
}
