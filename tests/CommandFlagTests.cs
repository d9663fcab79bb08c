using CommandFlag;
using Xunit;

namespace Tests
{
    public class CommandFlagTests
    {
        [Fact]
        public void ParsesValueAndSwitch()
        {
            Assert.True(Flag.TryParse("/StartUri=start://acc/debug", out var flag));
            Assert.True(flag.TryGet<string>("starturi", out var uri));
            Assert.Equal("start://acc", uri);
            Assert.True(flag.Exsit("debug"));
            Assert.False(flag.Exsit("missing"));
        }

        [Fact]
        public void InputWithoutSlashFails()
        {
            Assert.False(Flag.TryParse("StartUri", out var flag));
            Assert.Null(flag);
        }
    }
}
