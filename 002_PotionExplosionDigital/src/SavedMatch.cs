/*
 * Bundle of a match's event log together with its rules configuration, game instance and details.
 */
using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;

public struct SavedMatch {
	public List< GameEvent > matchLog;
	public PEDRulezConfiguration configuration;
	public GameInstance instance;
	public PEXGameDetails details;
}
