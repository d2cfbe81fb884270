using System;
using UnityEngine;

namespace Example {
	// The start: the host plays Unity's part and reads the commands (README) from standard input until the end or a quit.
	public static class Program {
		public static void Main() {
			Commands.Setup();
			string line;
			while (!Host.quit && (line = Console.ReadLine()) != null)
				Console.Write(Commands.Run(line));
		}
	}
}
