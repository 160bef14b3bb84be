using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using MessageCenterNet.Enum;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageCenterNet.Tests
{
    /// <summary>Clients and the center's service over loopback net.tcp (the setting Mono needs), hosted as App.InitService hosts it.</summary>
    public class MessageCenterTests : IDisposable
    {
        readonly ServiceHost m_host;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own port, host and emptied
        /// message list.
        /// </summary>
        public MessageCenterTests()
        {
            // GetServiceAddress reads the port from this variable.
            Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, FreePort().ToString());
            // Messages.Instance is shared by the whole process; leftovers from earlier tests are
            // removed.
            foreach (var msg in Messages.Instance.AllMessages)
                Messages.Instance.Remove(msg);

            Uri baseAddress = MessageCenterClient.GetServiceAddress();
            m_host = new ServiceHost(typeof(MessageCenterService), baseAddress);
            m_host.AddServiceEndpoint(typeof(IMessageService), MessageCenterClient.GetServiceBinding(baseAddress), baseAddress);
            m_host.Open();
        }

        public void Dispose()
        {
            // Also runs after NoCenterRunningAndNotToBeStarted has already closed the host.
            m_host.Abort();
            // Cleared so later code does not target this test's port.
            Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, null);
        }

        /// <summary>
        /// The OS picks a free loopback port. It is released again before the host opens, so
        /// another process could take it in between.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls for up to 5 s (50 × 100 ms) and returns null on timeout.
        /// </summary>
        static Message WaitMessage(string title)
        {
            for (int i = 0; i < 50; i++)
            {
                var msg = Messages.Instance.AllMessages.FirstOrDefault(m => m.Title == title);
                if (msg != null)
                    return msg;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void MessageReachesCenterAndActivationCallsSenderBack()
        {
            Assert.StartsWith("net.tcp://127.0.0.1:", MessageCenterClient.GetServiceAddress().ToString());

            var callBack = new MessageCallBack();
            var activated = new ManualResetEventSlim();
            callBack.EventActivate += (s, e) => activated.Set();

            // as 051 does for the studies warning
            Assert.True(MessageCenterClient.SendMessageService(MessageType.Popup, "Backup", "Studies are not backed up", null, null, callBack));

            var msg = WaitMessage("Backup");
            Assert.NotNull(msg);
            Assert.Equal(MessageType.Popup, msg.Type);
            Assert.Equal("Studies are not backed up", msg.Description);

            // the user clicks the message in the center window (MessageCenterVM.ActivateCommand)
            Messages.Instance.Activate(msg);

            // The sender's callback session must still be open for activation to reach it. An
            // activated message leaves the list.
            Assert.True(activated.Wait(TimeSpan.FromSeconds(10)));
            Assert.DoesNotContain(msg, Messages.Instance.AllMessages);
        }

        [Fact]
        public void MessageWithoutCallBackCanBeActivatedAfterSenderLeft()
        {
            // as 022/030 do: fire and forget, the sender's session is closed at once
            Assert.True(MessageCenterClient.SendMessage(MessageType.Warning, "Restore", "Done", "", null, true));

            var msg = WaitMessage("Restore");
            Assert.NotNull(msg);
            Assert.Equal(MessageType.Warning, msg.Type);

            Messages.Instance.Activate(msg);
            // With no callback, activation still removes the message.
            Assert.Empty(Messages.Instance.AllMessages);
        }

        [Fact]
        public void NoCenterRunningAndNotToBeStarted()
        {
            // With the host closed, and with the last argument false so no center is started,
            // SendMessage returns false and nothing is added.
            m_host.Close();

            Assert.False(MessageCenterClient.SendMessage(MessageType.Error, "Backup", "failed", null, null, false));
            Assert.Empty(Messages.Instance.AllMessages);
        }
    }
}
