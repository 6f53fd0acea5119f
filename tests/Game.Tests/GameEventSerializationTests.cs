/*
 * Serializes a Cause and a Consequence, reads each back through DeserializePEGameEvent, and checks
 * that class, id, event type and parameters all match.
 */
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Serialization;
using Xunit;

public class GameEventSerializationTests
{
	[Fact]
	public void SerializedEventsReadBackWithTheirIdTypeAndParameters()
	{
		GameEvent[] events = { new Cause(21, 0, 3, -1), new Consequence(60) };
		foreach (GameEvent written in events)
		{
			GameEvent read = GenericInfrastructureExt.DeserializePEGameEvent(written.Serialize());
			// The type check catches an event read back as the wrong class.
			Assert.Equal(written.GetType(), read.GetType());
			Assert.Equal(written.id, read.id);
			Assert.Equal(written.type, read.type);
			Assert.Equal(written.parameters, read.parameters);
		}
	}
}
