using MoonSharp.Interpreter;

// The base of each kind's Lua proxy: the object that the proxy stands for.
public class StarProxy<T> {
	[MoonSharpHidden]
	public T real;
}
