using Xunit;

namespace Fetch.Common.Tests
{
    // Needs stubs/ on PATH for ping.exe and net.exe, as the README's test command sets it
    public class NetUseTests
    {
        [Fact]
        public void PingIsTrueOnlyForAHostThatResolves()
        {
            Assert.True(NetUse.Ping("localhost", 5000));
            Assert.False(NetUse.Ping("no-such-host.invalid", 5000));
        }

        [Fact]
        public void ConnectNeedsAnAnsweringHostAndPassesOddPasswordsWhole()
        {
            Assert.True(NetUse.Connect("localhost", "salary", "secret", 5000));
            Assert.True(NetUse.Connect("localhost", "salary", "pa ss\"word\\", 5000));
            Assert.False(NetUse.Connect("no-such-host.invalid", "salary", "secret", 5000));
            NetUse.DelConnection("localhost", 5000);
        }
    }
}
