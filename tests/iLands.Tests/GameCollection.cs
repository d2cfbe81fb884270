using Xunit;

namespace iLands.Tests {
	// The engine stand-in, the database and the world are static: tests that touch them run one at a time.
	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection {
	}
}
