using dradelin.Game.Networking;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    // The game's networking on the UNet stand-in.
    public class NetworkingTests
    {
        // A trigger message goes out as the server's SendToAll frames it and is read back the way the
        // game's handlers read it (NetworkMessage.ReadMessage); ids above 240 and the trigger index
        // travel as packed uints and must come back unchanged.
        [Fact]
        public void TriggerMessageRoundTripsThroughWriterAndReader()
        {
            TriggerMessage sent = new TriggerMessage();
            sent.netId = new NetworkInstanceId(300);
            sent.userNetId = new NetworkInstanceId(70000);
            sent.triggerId = 2;

            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(GameMessage.TriggerHack);
            sent.Serialize(writer);
            writer.FinishMessage();

            NetworkReader reader = new NetworkReader(writer);
            ushort size = reader.ReadUInt16();
            NetworkMessage netMsg = new NetworkMessage { msgType = reader.ReadInt16(), reader = reader };
            TriggerMessage received = netMsg.ReadMessage<TriggerMessage>();

            Assert.Equal(writer.Position - 4, size);
            Assert.Equal(GameMessage.TriggerHack, netMsg.msgType);
            Assert.Equal(sent.netId, received.netId);
            Assert.Equal(sent.userNetId, received.userNetId);
            Assert.Equal(2, received.triggerId);
            Assert.Equal(reader.Length, (int)reader.Position);
        }
    }
}
