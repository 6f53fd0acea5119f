// Stand-in for the backend SDK's protobuf model of game data (ServerConnection.GameDataModel): the contracts
// of parts 001 and 003 (GameStateBase, its seats and events) written and read with protobuf-net.
using System;
using System.IO;
using ProtoBuf.Meta;

namespace RentaBex.PlayReal.Plugin.Network
{
    public class GameDataTypeModel
    {
        public object Deserialize(Stream source, object value, Type type)
        {
            return RuntimeTypeModel.Default.Deserialize(source, value, type);
        }

        public void Serialize(Stream destination, object value)
        {
            RuntimeTypeModel.Default.Serialize(destination, value);
        }
    }
}
