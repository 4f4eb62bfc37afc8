// Track numbers outside 1..16 on which the primary light and the players stand.
public static class Classification {
	public const int light = 17, player = 18;
}
