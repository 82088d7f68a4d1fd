using System;
using System.Linq;
using Stubs;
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
            // Once a call has failed, the notifier stays disconnected and declines later calls
            // with -1 or false instead of throwing.
            Assert.Equal(-1, notifier.Notify("Disk full", false));
            Assert.False(notifier.Clear());
            notifier.Dispose();
        }

        [Fact]
        public void PostedMessagesGetEventIdsAndDeclinedOnesMinusOne()
        {
            using var service = new NotifierService();
            using var notifier = new AgentNotifier("Backup");
            Assert.Equal(1, notifier.Notify("Started", false));
            // A blank message is declined and takes no EventId, so the next message gets 2, not 3.
            Assert.Equal(-1, notifier.Notify("", false));
            Assert.Equal(2, notifier.Notify("Done", true));
            Assert.Equal(("Done", true), service.Shown[("Backup", "Backup2")]);
        }

        [Fact]
        public void ClearRemovesOneEventIdThenAllTheRest()
        {
            using var service = new NotifierService();
            using var notifier = new AgentNotifier("Backup");
            notifier.Notify("Started", false);
            notifier.Notify("Done", false);
            Assert.True(notifier.Clear(1));
            Assert.Equal("Backup2", service.Shown.Keys.Single().Tag);
            // Clear with no argument removes every remaining message of the agent, which here is
            // only Backup2.
            Assert.True(notifier.Clear());
            Assert.Empty(service.Shown);
        }

        [Fact]
        public void DisposeClearsTheMessagesAndDisconnects()
        {
            using var service = new NotifierService();
            var notifier = new AgentNotifier("Backup");
            notifier.Notify("Done", false);
            notifier.Dispose();
            Assert.Empty(service.Shown);
            Assert.False(notifier.IsConnected);
        }
    }
}
