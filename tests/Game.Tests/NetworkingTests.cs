using dradelin.Game.Networking;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    // The game's networking on the UNet stand-in.
    public class NetworkingTests
    {
        // A matchmaking message goes out as a UNet message and is read back by the receiving side's
        // handler path (NetworkMessage.ReadMessage); ints travel as packed uints, so -1 and a port
        // above one byte must survive the round trip.
        [Fact]
        public void SearchMessageRoundTripsThroughWriterAndReader()
        {
            SearchMessage sent = new SearchMessage();
            sent.publicAddress = "127.0.0.1";
            sent.publicPort = 27015;
            sent.privateAddress = "";
            sent.privatePort = 27016;
            sent.guid = "1234567890123";
            sent.slotId = -1;

            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(60);
            sent.Serialize(writer);
            writer.FinishMessage();

            NetworkReader reader = new NetworkReader(writer);
            ushort size = reader.ReadUInt16();
            short msgType = reader.ReadInt16();
            NetworkMessage netMsg = new NetworkMessage { msgType = msgType, reader = reader };
            SearchMessage received = netMsg.ReadMessage<SearchMessage>();

            Assert.Equal(writer.Position - 4, size);
            Assert.Equal(60, msgType);
            Assert.Equal(sent.publicAddress, received.publicAddress);
            Assert.Equal(27015, received.publicPort);
            Assert.Equal("", received.privateAddress);
            Assert.Equal(27016, received.privatePort);
            Assert.Equal(sent.guid, received.guid);
            Assert.Equal(-1, received.slotId);
            Assert.Equal(2, received.hostPreference);
            Assert.Equal(reader.Length, (int)reader.Position);
        }
    }
}
