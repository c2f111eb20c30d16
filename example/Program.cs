// The start: does Unity's part for the game's scripts in a console. It builds the scene, runs the
// frame loop and reads one command a line from standard input (see README.md).
using System;
using System.IO;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] _args)
		{
			string dataPath = "./PersistentData";
			bool debug = false;
			RuntimePlatform platform = RuntimePlatform.Android;
			for (int i = 0; i < _args.Length; i++)
			{
				if (_args[i] == "--data" && i + 1 < _args.Length)
				{
					dataPath = _args[++i];
				}
				else if (_args[i] == "--debug")
				{
					debug = true;
				}
				else if (_args[i] == "--platform" && i + 1 < _args.Length)
				{
					platform = (RuntimePlatform)System.Enum.Parse(typeof(RuntimePlatform), _args[++i]);
				}
			}

			GameStart start = new GameStart(Path.GetFullPath(dataPath), debug, platform);
			string line;
			while (!start.Quit && (line = Console.ReadLine()) != null)
			{
				start.Run(line);
			}
			return 0;
		}
	}
}
