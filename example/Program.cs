using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The game's start: loads the scene, then takes the player's input from the arguments, in order.
// A button's name clicks that button; a number runs that many seconds of frames and prints the status.
string unknown = args.FirstOrDefault(a => !GameScene.Buttons.Contains(a) && !float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
if (unknown != null) {
    Console.WriteLine($"Unknown argument '{unknown}'. Takes seconds to run, or a button: {string.Join(", ", GameScene.Buttons)}");
    return 1;
}

GameScene scene = GameScene.Load();
foreach (string arg in args) {
    if (GameScene.Buttons.Contains(arg)) {
        scene.Click(arg);
        continue;
    }
    Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
    Console.WriteLine(scene.Status());
}
return 0;
