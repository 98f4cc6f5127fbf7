using System;
using System.Collections;
using Cyvinix.PPC.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The pinpad stand-in keeps its state per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvinix.PPC.Tests
{
    /// <summary>
    /// Each test starts with no PPC_STUB_ settings but the port, COM3, which is open and held, and
    /// with the pinpad reset.
    /// </summary>
    public abstract class PinpadTest
    {
        protected const string Port = "COM3";

        protected static readonly Interface Api = new Interface();

        protected PinpadTest()
        {
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("PPC_STUB_")) Set((string)variable.Key, null);
            }
            Set("PPC_STUB_PORT", Port);
            Assert.Equal(0, Result(Call("PPC_OpenSerial", new { pbPort = Port })));
            Assert.Equal(0, Result(Call("PPC_PowerReset")));
        }

        protected static void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);

        protected static JObject Call(string function, object parameters = null) =>
            JObject.Parse(Api.Call(function, JsonConvert.SerializeObject(parameters ?? new { })));

        protected static int Result(JObject answer) => (int?)answer["dwResult"] ?? throw new Exception(answer.ToString());
    }
}
