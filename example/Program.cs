// The start: builds the scene and runs it in real time (50 frames a second); each input line goes to the scripts,
// then a second of frames passes and the scene is printed. End of input ends it.
using System;
using System.Collections.Concurrent;
using System.Threading;

var lines = new BlockingCollection<string>();
new Thread(() => {
	string line;
	while ((line = Console.ReadLine()) != null) lines.Add(line);
	lines.CompleteAdding();
}) { IsBackground = true }.Start();

Game.Build();
Game.Frames(50, 20);
Console.Write(Game.Print());
while (!lines.IsCompleted) {
	if (lines.TryTake(out string line, 20)) {
		Console.WriteLine("> " + line);
		Game.Input(line);
		Game.Frames(50, 20);
		Console.Write(Game.Print());
	} else {
		Game.Frames(1);
	}
}
