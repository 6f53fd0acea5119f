using ProtoBuf;
using System;

namespace PotionExplosionDigital.Protobuf
{
	/// <summary>
	/// One rules-engine cause sent over the network: its id, its parameters and what it is for.
	/// </summary>
	[Serializable, ProtoContract]
	public class GeneralPurposeEvent
	{
		[ProtoMember(1)]
		public int id;

		[ProtoMember(2)]
		public int[] parameters;

		[ProtoMember(3)]
		public EventPurpose purpose;
	}
}
