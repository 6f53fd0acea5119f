/*
 * Wraps a GeneralPurposeEvent payload for protobuf serialization in two forms: an event tagged
 * with a player ID and time, and a message tagged with a serial number.
 */
using PotionExplosionDigital.Protobuf;
using ProtoBuf;
using System;

namespace PEX.Nordadex.ProtoBuf
{
	[Serializable, ProtoContract]
	public class NetworkEvent : RentaBex.PlayReal.Plugin.Domain.GameState.IEvent
	{
		[ProtoMember(1)]
		public int PlayerLocalID { get; set; }

		[ProtoMember(2)]
		public long Time { get; set; }

		[ProtoMember(3)]
		public GeneralPurposeEvent payload;
	}

	[Serializable, ProtoContract]
	public class NetworkMessage : RentaBex.PlayReal.Plugin.Domain.Message.IMessage
    {
		public NetworkMessage()
		{
			payload = null;
			MessageSerialNumber = Int32.MaxValue;
		}

		/// <summary>
		/// The serial defaults to Int32.MaxValue, the same value the parameterless constructor
		/// sets.
		/// </summary>
		public NetworkMessage(GeneralPurposeEvent evt, int serial = Int32.MaxValue)
		{
			payload = evt;
			MessageSerialNumber = serial;
		}


		[ProtoMember(1)]
		public GeneralPurposeEvent payload;

		[ProtoMember(2)]
		public int MessageSerialNumber { get; set; }
    }
}
