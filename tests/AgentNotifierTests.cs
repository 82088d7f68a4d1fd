using System;
using Xunit;

namespace Brimeto.Empower.Notifier.Tests
{
    // One class, so that no two tests use the pipe at once.
    public class AgentNotifierTests
    {
        [Fact]
        public void EmptyAgentNameIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new AgentNotifier(""));
        }

        [Fact]
        public void UnreachableServiceThrowsThenCallsDecline()
        {
            Assert.Throws<AgentNotifierException>(() => new AgentNotifier("Backup").Clear(1));
            var notifier = new AgentNotifier("Backup");
            Assert.Throws<AgentNotifierException>(() => notifier.Notify("Disk full", false));
            Assert.False(notifier.IsConnected);
            Assert.Equal(-1, notifier.Notify("Disk full", false));
            Assert.False(notifier.Clear());
            notifier.Dispose();
        }
    }
}
