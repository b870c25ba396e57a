// The start: boots the game's main scene (or the scene named as argument) and reads one command a
// line from standard input, or from a file given as argument.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = "Main";
		TextReader input = Console.In;
		foreach (var arg in args)
		{
			if (File.Exists(arg)) input = new StreamReader(arg);
			else scene = arg;
		}
		var host = new Host();
		host.Boot(scene);
		string line;
		while (!host.Quit && (line = input.ReadLine()) != null)
		{
			Console.WriteLine("> " + line.Trim());
			var answer = host.Run(line);
			if (answer != null) Console.WriteLine(answer);
		}
		if (!host.Quit) host.Run("quit");
		return 0;
	}
}
