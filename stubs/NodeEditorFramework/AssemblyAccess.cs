// Stand-in for the node-graph editor framework: lets the game's nodes override the framework's protected internal members, as when both were built together.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game")]
