// The start: does the engine's part for the game and no more. It lists the scenes, loads the menu,
// then plays the commands typed on standard input, or in the file named on the command line, until
// the input ends or the game quits.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

WhiteDoorScenes.Register();
SceneManager.LoadScene(WhiteDoorScenes.Menu);
Engine.Step();

TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
for (string line = input.ReadLine(); line != null && !Engine.HasQuit; line = input.ReadLine())
{
    Commands.Run(line);
}

if (Engine.HasQuit)
{
    Console.WriteLine("The game has quit.");
}
