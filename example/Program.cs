using System;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

// One frame a line of keys held (E left hand, Q right hand, W A S D walk), then what the frame left
var player = Level.Build();
string line;
while ((line = Console.ReadLine()) != null)
{
    Input.RunFrame(line.Trim());
    // Level.Build adds no Rigidbody to the player, so it is looked up here; if none was added at
    // spawn, the next line throws.
    var rb = player.GetComponent<Rigidbody>();
    string report = "player " + player.transform.position + " kinematic " + rb.isKinematic + " velocity " + rb.linearVelocity;
    foreach (var name in new[] { "Left_Arm_0", "Right_Arm_0" })
    {
        var arm = GameObject.Find(name);
        // An arm exists only while its hand holds; the check also skips a destroyed one.
        if (arm)
        {
            report += " | " + name + " " + arm.transform.position + " length " + arm.transform.localScale.y.ToString("F2");
        }
    }
    Console.WriteLine(report);
}

// The scene, as the engine would load it, with the host's player spawned
public static class Level
{
    public static GameObject Build()
    {
        Scene.Clear();
        // A fresh manager restarts ids and the player registry, so the scene can be built again.
        NetworkManager.Singleton = new NetworkManager();

        // The arm prefab: an asset, kept where no ray meets it
        var prefab = Box("Cube", new Vector3(0, -1000, 0), 1);
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<NetworkRigidbody>();
        prefab.AddComponent<NetworkObject>();

        // A kinematic wall straight ahead, to swing from
        var wall = Box("Wall", new Vector3(0, 0, 10), 1);
        wall.AddComponent<Rigidbody>().isKinematic = true;
        wall.AddComponent<NetworkObject>().Spawn();

        // A loose crate to the right, to drag, and another player to the left, not to be grabbed
        Box("Crate", new Vector3(1, 0, 5), 0.5f).AddComponent<NetworkObject>().Spawn();
        var other = Box("Other Player", new Vector3(-1, 0, 5), 0.5f);
        other.tag = "Player";
        other.AddComponent<NetworkObject>().Spawn();

        var player = new GameObject("Player");
        var grabber = player.AddComponent<Grabber>();
        grabber.player = player;
        grabber.playerCamera = player.AddComponent<Camera>();
        grabber.playerMovement = player.AddComponent<PlayerMovement>();
        grabber.prefabCube = prefab;
        // Last, since Spawn calls OnNetworkSpawn only on components already added. Spawned: wall,
        // crate, other player, player.
        player.AddComponent<NetworkObject>().SpawnAsPlayerObject(NetworkManager.Singleton.LocalClientId);
        return player;
    }

    static GameObject Box(string name, Vector3 position, float size)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.transform.localScale = new Vector3(size, size, size);
        box.AddComponent<BoxCollider>();
        return box;
    }
}
