/// <summary>
/// Three activation rules: cannot activate, activate if available, or activate anyway.
/// </summary>
public enum PotionActivationCondition {
	CantActivate,
	ActivateIfAvailable,
	ActivateAnyway
}
