/// <summary>
/// Exposes horizontal and vertical input values as read-only floats.
/// </summary>
public interface interfaceControl {
	float horizontal { get; }
	float vertical { get; }
}
