using MoonSharp.Interpreter;

// A bank of device parameters, as Lua's bank[n].
public class VisionBank {
	public int bank;

	public VisionBank(int bank) {
		this.bank = bank;
	}

	public class Proxy : StarProxy<VisionBank> {
		[MoonSharpHidden]
		public Proxy(VisionBank r) {
			real = r;
		}
	}
}
