using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Dorrabex.EvneNo.Web.Tests
{
    /// <summary>The hub ComHub as the started program serves it at http://127.0.0.1:8080/signalr.</summary>
    public class HubTests
    {
        private const string Url = "http://127.0.0.1:8080/";

        /// <summary>
        /// Fails unless the task finishes first: WhenAny returns whichever task ends earlier, and
        /// Same checks it is this one rather than the 20-second delay.
        /// </summary>
        private static async Task<string> Within(Task<string> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(20))));
            return await task;
        }

        /// <summary>
        /// Completes only on the exact text, so other broadcasts are ignored; TrySetResult makes a
        /// repeated message harmless.
        /// </summary>
        private static TaskCompletionSource<string> Expect(IHubProxy hub, string callback, string message)
        {
            var received = new TaskCompletionSource<string>();
            hub.On<string>(callback, text => { if (text == message) received.TrySetResult(text); });
            return received;
        }

        [Fact]
        public async Task SendAndInterSendReachEveryConnection()
        {
            using (var first = new HubConnection(Url))
            using (var second = new HubConnection(Url))
            {
                IHubProxy firstHub = first.CreateHubProxy("ComHub"), secondHub = second.CreateHubProxy("ComHub");
                var firstGot = Expect(firstHub, "sendMessage", "TicketCalled(7,3)");
                var secondGot = Expect(secondHub, "sendMessage", "TicketCalled(7,3)");
                var secondGotInter = Expect(secondHub, "sendInterMessage", "FlashNumber(7,3)");
                // Handlers are registered before Start, as the SignalR client needs its proxies
                // and callbacks set up before connecting.
                await first.Start();
                await second.Start();
                await firstHub.Invoke("Send", "TicketCalled(7,3)");
                await firstHub.Invoke("InterSend", "FlashNumber(7,3)");
                Assert.Equal("TicketCalled(7,3)", await Within(firstGot.Task));
                Assert.Equal("TicketCalled(7,3)", await Within(secondGot.Task));
                // InterSend arrives through a separate callback, sendInterMessage.
                Assert.Equal("FlashNumber(7,3)", await Within(secondGotInter.Task));
            }
        }

        [Fact]
        public async Task OthersSeeANamedClientConnectAndLeave()
        {
            using (var watcher = new HubConnection(Url))
            {
                IHubProxy hub = watcher.CreateHubProxy("ComHub");
                var connected = Expect(hub, "sendMessage", "CONNECTED-counter7");
                var disconnected = Expect(hub, "sendMessage", "DISCONNECTED-counter7");
                await watcher.Start();
                // The query string carries UserName=counter7, which the announcements must name.
                var named = new HubConnection(Url, "UserName=counter7");
                named.CreateHubProxy("ComHub");
                await named.Start();
                Assert.Equal("CONNECTED-counter7", await Within(connected.Task));
                // Stopping the named client must make the watcher receive DISCONNECTED-counter7.
                named.Stop();
                Assert.Equal("DISCONNECTED-counter7", await Within(disconnected.Task));
            }
        }
    }
}
