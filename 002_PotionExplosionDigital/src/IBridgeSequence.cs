/*
 * Contract that turns a rules cause and its accepted consequences, each paired with match
 * snapshots, into graphic events: either an array from Finale or, when IsSingleFinale holds, one
 * event from SingleFinale.
 */
using PotionExplosionDigital.Rules;

using LSA.Logic.GenericInfrastructure;

public interface IBridgeSequence {
	int Performer { get; }
	bool IsSingleFinale { get; }

	bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot);
	void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot);

	bool CanContinue(Consequence possibleStep);
	void Continue(Consequence step, PEMatchStateSnapshot snapshot);

	PEXGraphicEvent[] Finale();
	PEXGraphicEvent SingleFinale();
}
