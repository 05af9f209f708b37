// The start: plays the game from standard input, one command a line (see README.md).
using System;
using System.Globalization;
using UnityEngine;

// Plain log messages go to standard error with a "log: " prefix. Other log types go to standard
// output with their lowercased type name as prefix, for example "warning: ...".
Application.logMessageReceived += (message, stackTrace, type) =>
{
    if (type == LogType.Log) Console.Error.WriteLine("log: " + message);
    else Console.WriteLine($"{type.ToString().ToLowerInvariant()}: {message}");
};
var game = new Game();

string line;
// Reading stops at end of input or as soon as the game has quit.
while (!game.quit && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines whose first word starts with # are skipped.
    if (words.Length == 0 || words[0].StartsWith("#")) continue;
    // A trailing number picks the keyboard, so "a 2" presses a on keyboard 2. Without one,
    // keyboard 1 is used, and wait ignores the value.
    int keyboard = words.Length > 1 && int.TryParse(words[^1], out int number) ? number : 1;
    switch (words[0])
    {
        case "wait":
            // The seconds are parsed with invariant culture, so "0.5" works everywhere. A wait
            // with no argument throws.
            game.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            Console.WriteLine(game.Status());
            string screen = game.Screen();
            if (screen.Length > 0) Console.WriteLine("  screen: " + screen);
            break;
        case "hold":
            Game.Keyboards[keyboard - 1].Press(words[1]);
            break;
        case "release":
            Game.Keyboards[keyboard - 1].Release(words[1]);
            break;
        case "plug":
            game.Plug();
            break;
        case "unplug":
            game.Unplug();
            break;
        // Any other first word is taken as a key name, pressed and then released one frame later.
        default:
            game.Press(words[0], keyboard);
            break;
    }
}

// Reports whether the loop ended because the game quit or because input ran out.
Console.WriteLine(game.quit ? "quit" : "end of input");
