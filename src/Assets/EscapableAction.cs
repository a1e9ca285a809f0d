/// <summary>
/// A single-method contract: implementers handle an Escaped call that takes and returns nothing.
/// </summary>
public interface EscapableAction {
	void Escaped();
}
