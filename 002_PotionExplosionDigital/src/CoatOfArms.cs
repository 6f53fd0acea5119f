
/// <summary>
/// Avatar values held by PlayerInfoGraphic and PlayerScoreInfoGraphic, numbered from 0 in
/// declaration order.
/// </summary>
public enum CoatOfArms {
	dragon,
	fairy,
	ogre,
	unicorn,
	dragon_ai,
	fairy_ai,
	ogre_ai,
	unicorn_ai,
	custom,
	openSlot,
	invitation,
	placeholder,
	tutorial,
	draw,
	robot,
}
