extern alias host;
extern alias client;
using MyPacket;
using Xunit;
using HostTransmission = host::MyTransmission.Transmission;
using ClientTransmission = client::MyTransmission.Transmission;

namespace UploadTests
{
    public class PacketTests
    {
        [Fact]
        public void NewPacketsCrossBetweenThePrograms()
        {
            // The client asks, the host reads and matches by type name; and back.
            Assert.Equal("MyPacket.RequestCurrentTasks_Packet",
                HostTransmission.DeserializeObject(ClientTransmission.SerializeObject(new RequestCurrentTasks_Packet())).ToString());
            Assert.Equal("MyPacket.RequestSetting_Packet",
                HostTransmission.DeserializeObject(ClientTransmission.SerializeObject(new RequestSetting_Packet())).ToString());
            Assert.Equal("MyPacket.FinishAddNodes_Packet",
                ClientTransmission.DeserializeObject(HostTransmission.SerializeObject(new FinishAddNodes_Packet())).ToString());
        }
    }
}
