/*
 * Each bank[n] read builds a fresh VisionBank; n is not range-checked.
 */
using MoonSharp.Interpreter;

// Lua's bank[n].
[MoonSharpUserData]
public class VisionBankIndexer {
	public VisionBank this[int n] {
		get { return new VisionBank(n); }
	}
}
