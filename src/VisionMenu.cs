/// <summary>
/// A plain class whose only member is an empty Proxy class.
/// </summary>
public class VisionMenu {
	public class Proxy {
	}
}
