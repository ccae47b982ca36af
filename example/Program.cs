/*
 * Runs the example end to end. Main builds the map, weapon, unit and deposit assets, registers the
 * Arena level with a scene builder and also builds the scene once directly. It then runs the host
 * and prints the log together with the manager's game state and commander count. BuildScene places
 * the camera, the Manager and Launcher with the map, two soldiers, a gold deposit, and the food,
 * obstacle and shield objects.
 */
using System;
using Fury;
using Fury.Behaviors;
using UnityEngine;
using Library = Fury.Database;

/// <summary>
/// Plays the host's part: loads the assets, builds the scene as the editor would open it, runs a
/// few seconds of frames in play mode and prints the log. Blank placeholders stand for the art.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Reset();

        // Assets.
        var map = Host.LoadAsset<Library.Map>("Arena", new
        {
            _Scene = "Arena",
            _Commanders = new[]
            {
                Host.Deserialize<Library.Commander>(new { _IsRequired = true, _CommanderType = CommanderTypes.Player, _DefaultTeam = 0 }),
                Host.Deserialize<Library.Commander>(new { _IsRequired = true, _CommanderType = CommanderTypes.AI, _DefaultTeam = 1 }),
            },
        });
        // The soldier asset holds sword by reference, so both soldiers attack with range 1 and
        // damage 25.
        var sword = Host.LoadAsset<Library.Weapon>("Sword", new { _Range = 1f, _Damage = 25 });
        var soldier = Host.LoadAsset<Library.Unit>("Soldier", new { _Prefab = Host.Prefab("Soldier"), _Weapon = sword, _Height = 2f });
        var gold = Host.LoadAsset<Library.Deposit>("Gold", new { _Prefab = Host.Prefab("Gold"), _Radius = 1f });

        // The same builder serves a later load of Arena, while the direct call builds the first
        // copy now.
        Host.AddLevel("Arena", () => BuildScene(map, soldier, gold));
        BuildScene(map, soldier, gold);

        Host.Run(3f);

        foreach (string line in Host.Log)
        {
            Console.WriteLine(line);
        }

        // Read after the run, so this shows the state the frames left behind.
        Console.WriteLine("Game state: " + Manager.Instance.GameState + ", commanders: " + Manager.Instance.Commanders.Count);
    }

    static void BuildScene(Library.Map map, Library.Unit soldier, Library.Deposit gold)
    {
        var camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
        camera.transform.position = new Vector3(0, 20, -10);
        camera.transform.rotation = Quaternion.Euler(60, 0, 0);

        // The Manager gets the map as the only one it can offer.
        Host.Apply(new GameObject("Manager", typeof(Manager)).GetComponent<Manager>(), new { AvailableMaps = new[] { map } });
        Host.Apply(new GameObject("Launcher", typeof(Launcher)).GetComponent<Launcher>(), new { Map = map });

        for (int i = 0; i < 2; i++)
        {
            var unit = new GameObject("Soldier " + i, typeof(Fury.Behaviors.Unit));
            // Centres sit at x = 0 and x = 4, so their edge gap is 4 minus both radii, wider than
            // the sword's range of 1 unless the radii add up to at least 3.
            unit.transform.position = new Vector3(i * 4, 0, 0);
            // The loop index picks the owner: 0 gives CommanderIndices.One and 1 gives Two, the
            // map's player and AI slots in that order.
            Host.Apply(unit.GetComponent<Fury.Behaviors.Unit>(), new { DefaultOwner = (CommanderIndices)i, _Properties = soldier });
        }

        var deposit = new GameObject("Gold", typeof(Deposit));
        deposit.transform.position = new Vector3(0, 0, 6);
        Host.Apply(deposit.GetComponent<Deposit>(), new { _Properties = gold });

        Host.Apply(new GameObject("Food", typeof(Create_Food)).GetComponent<Create_Food>(), new
        {
            Food_Cb = Host.Prefab("Food Cube"),
            Food_Cylind = Host.Prefab("Food Cylinder"),
            Food_Sph = Host.Prefab("Food Sphere"),
            cam = camera,
        });
        Host.Apply(new GameObject("Obstacles", typeof(Create_Obstacle)).GetComponent<Create_Obstacle>(), new { Obstacle = Host.Prefab("Obstacle") });

        new GameObject("Shield", typeof(Renderer), typeof(PlayerShieldCTRL));
    }
}
