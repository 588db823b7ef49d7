/*
 * The stand-in game's console: `GameHost GAMEFOLDER` loads the plug-in from that game folder and
 * then takes one scene command a line on standard input (see the README). `quit` quits cleanly;
 * input that ends without it ends the program as a crash would, without OnApplicationQuit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SpellBrigadeLootBeams.Core;
using UnityEngine;

namespace GameHost;

public static class Program
{
    private static readonly Dictionary<string, PointerType> Kinds = new()
    {
        ["health"] = PointerType.CollectableHealth,
        ["magnet"] = PointerType.CollectableMagnet,
        ["artifact"] = PointerType.CollectableArtifact,
    };

    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: GameHost GAMEFOLDER");
            return 2;
        }
        var game = new Game(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            try
            {
                if (!Run(game, w)) return 0;
            }
            catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException
                                           or KeyNotFoundException or InvalidCastException)
            {
                Console.WriteLine($"cannot do '{line}': {ex.Message}");
            }
        }
        return 0;
    }

    /// <summary>Runs one command; false once the game has quit.</summary>
    private static bool Run(Game game, string[] w)
    {
        switch (w[0])
        {
            case "pickup":
                Console.WriteLine($"pickup {game.Pickup(Kinds[w[1]], Vec(w, 2))}");
                break;
            case "move":
                game.Move(Int(w[1]), Vec(w, 2));
                break;
            case "take":
                game.Take(Int(w[1]));
                break;
            case "player":
                game.Player(w[1] == "off" ? null : Vec(w, 1));
                break;
            case "camera":
                game.Camera.transform.position = Vec(w, 1);
                break;
            case "server":
                game.Spawner.IsServer = OnOff(w[1]);
                break;
            case "ctrl+l":
                game.PressCtrlL();
                break;
            case "announce":
                if (!HexColor.TryParse(w[6], out float r, out float g, out float b, out float a))
                    throw new FormatException($"'{w[6]}' is not a colour like #RRGGBB");
                game.Announce(w[1], Int(w[2]), Vec(w, 3), new Color(r, g, b, a));
                break;
            case "unannounce":
                game.Unannounce(w[1], Int(w[2]));
                break;
            case "set":
                int dot = w[1].IndexOf('.');
                game.Set(w[1][..dot], w[1][(dot + 1)..], w[2]);
                break;
            case "kit":
                SpellBrigadeTestKit.SelfTestApi.LootBeamsHidden = OnOff(w[1]);
                break;
            case "frames":
                game.Frames(Int(w[1]));
                break;
            case "beams":
                foreach (string beam in game.Beams()) Console.WriteLine(beam);
                break;
            case "quit":
                game.Quit();
                return false;
            default:
                Console.WriteLine($"unknown command: {w[0]}");
                break;
        }
        return true;
    }

    private static bool OnOff(string text) =>
        text switch { "on" => true, "off" => false, _ => throw new FormatException($"'{text}' is not on or off") };

    private static int Int(string text) => int.Parse(text, CultureInfo.InvariantCulture);

    private static Vector3 Vec(string[] w, int at) =>
        new(float.Parse(w[at], CultureInfo.InvariantCulture), float.Parse(w[at + 1], CultureInfo.InvariantCulture), float.Parse(w[at + 2], CultureInfo.InvariantCulture));
}
