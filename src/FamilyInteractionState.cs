/// <summary>
/// Three interaction states; the default enum value, 0, is kNone.
/// </summary>
public enum FamilyInteractionState {
	kNone,
	kBecomingFamily,
	kBecameFamily
}
