// Creates the demo game, runs it, and disposes it when Run returns.
using var game = new Demo.Demo();
game.Run();
