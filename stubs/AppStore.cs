// Stand-in for the app store that Purchaser asks to restore purchases: nothing is paid, only a test's own SetPaid call makes a product paid.
using System.Collections.Generic;
using System.Linq;

public static class AppStore {
	static readonly SortedSet<string> paid = new SortedSet<string>();

	public static string[] RestorePurchases() { return paid.ToArray(); }

	public static void SetPaid(string product) { paid.Add(product); }
}
