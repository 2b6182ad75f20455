/*
 * Exercises UDP send and receive over loopback. Each test binds its own receiver on its own port
 * and sets a receive timeout, so a lost datagram ends in an exception instead of a hang. Each
 * receiver is closed in a finally block so that its port is freed even when an assertion fails.
 */
namespace CP.Tests
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Xunit;

    /// <summary>
    /// The UDP class that carries clipboard texts and the local devices search, on 127.0.0.1 only.
    /// </summary>
    public class UDPTests
    {
        [Fact]
        public void SentTextReachesTheReceiver()
        {
            UDP receiver = new UDP(true, IPAddress.Loopback, 19000);
            try
            {
                receiver.SetRecieveTimeout(5000);
                UDP.Send("Привет", IPAddress.Loopback, 19000);
                receiver.Receive();

                // Decoding with Encoding.Default assumes that Send encodes the non-ASCII text the
                // same way.
                Assert.Equal("Привет", Encoding.Default.GetString(receiver.message));
                Assert.Equal(IPAddress.Loopback, receiver.ipSender.Address);
                Assert.True(receiver.IsRecive);
            }
            finally
            {
                receiver.Close();
            }
        }

        [Fact]
        public void ReceiveFromFoundDevicesDropsTextsFromOtherAddresses()
        {
            UDP receiver = new UDP(true, IPAddress.Loopback, 19004);
            try
            {
                receiver.SetRecieveTimeout(500);
                UDP.Send("чужой", IPAddress.Loopback, 19004);
                // With an empty address list, the loopback datagram is rejected and Receive waits
                // until the 500 ms timeout throws.
                Assert.Throws<SocketException>(() => receiver.Receive(new List<IPAddress>()));

                UDP.Send("свой", IPAddress.Loopback, 19004);
                receiver.Receive(new List<IPAddress> { IPAddress.Loopback });
                // The second text arrives, not the first, so the rejected datagram was consumed
                // rather than kept.
                Assert.Equal("свой", Encoding.Default.GetString(receiver.message));
            }
            finally
            {
                receiver.Close();
            }
        }

        [Fact]
        public void ReceiveWithNothingSentTimesOut()
        {
            UDP receiver = new UDP(true, IPAddress.Loopback, 19002);
            try
            {
                receiver.SetRecieveTimeout(200);

                SocketException e = Assert.Throws<SocketException>(() => receiver.Receive());
                // A timeout surfaces as a SocketException with code TimedOut, and IsRecive stays
                // false.
                Assert.Equal(SocketError.TimedOut, e.SocketErrorCode);
                Assert.False(receiver.IsRecive);
            }
            finally
            {
                receiver.Close();
            }
        }
    }
}
