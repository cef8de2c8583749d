/*
 * An api the host does not know must give exit code 1 and an error that names it.
 */
using Xunit;

namespace RENVAREX.Tests
{
    public class HostTests
    {
        [Fact]
        public void UnknownApiIsAnError()
        {
            Reply reply = Host.Run("no.such.api");
            Assert.Equal(1, reply.Exit);
            Assert.Contains("no.such.api", reply.Error);
        }
    }
}
