/*
 * Drives the scene that Level.Build makes through whole frames, then checks grabbing, swinging and
 * walking by finding objects by name and reading their transforms, bodies, joints and log lines.
 * Worked numbers lean on the stub's fixed 0.02-second frame and PlayerMovement's speed of 5, so
 * one walking frame moves 0.1.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using Xunit;

// Each test builds the example's scene and runs its frames; the stand-ins are static, so the tests run one by one
public class GrabberTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this initialiser rebuilds the scene before
    /// every test.
    /// </summary>
    GameObject player = Level.Build();
    Rigidbody Body => player.GetComponent<Rigidbody>();

    /// <summary>
    /// Each string is one frame's held keys; an empty one lets a key be pressed again, since
    /// GetKeyDown needs the key absent in the frame before.
    /// </summary>
    static void Frames(params string[] keys)
    {
        foreach (var held in keys)
        {
            Input.RunFrame(held);
        }
    }

    static void Walk(string key, int frames) => Frames(Enumerable.Repeat(key, frames).ToArray());

    [Fact]
    public void SpawnGivesThePlayerAFrozenRigidbodyAndANetworkRigidbody()
    {
        Assert.Equal(RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ, Body.constraints);
        Assert.NotNull(player.GetComponent<NetworkRigidbody>());
    }

    [Fact]
    public void GrabSpawnsAnArmAndAHoldPointJoinedToTheObject()
    {
        Frames("e");
        var arm = GameObject.Find("Left_Arm_0");
        Assert.Null(arm.GetComponent<BoxCollider>());
        Assert.Null(arm.GetComponent<Rigidbody>());
        var point = GameObject.Find("Cube(Clone)");
        // The wall stands at z 10 with size 1, so its near face, where the ray enters it, is at
        // 9.5.
        Assert.Equal(9.5f, point.transform.position.z);
        Assert.Equal(0.1f, point.transform.localScale.x);
        Assert.Same(GameObject.Find("Wall").GetComponent<Rigidbody>(), point.GetComponent<FixedJoint>().connectedBody);
    }

    [Fact]
    public void ReleaseDespawnsTheArmAndFreesTheHand()
    {
        // The second E lets go, though the wall is still in sight: a hand that holds does not grab again
        Frames("e", "", "e");
        Assert.Null(GameObject.Find("Left_Arm_0"));
        Assert.Null(GameObject.Find("Cube(Clone)"));
        // Four is what Level.Build spawns: the wall, the crate, the other player and the player;
        // the prefab is never spawned.
        Assert.Equal(4, NetworkManager.Singleton.SpawnManager.SpawnedObjects.Count);
        Frames("", "e");
        Assert.NotNull(GameObject.Find("Left_Arm_0"));
    }

    [Fact]
    public void ArmIsDrawnFromTheShoulderToTheHoldPoint()
    {
        Frames("e", "");
        var arm = GameObject.Find("Left_Arm_0").transform;
        Vector3 shoulder = new Vector3(1, 0, 0), hit = new Vector3(0, 0, 9.5f), line = hit - shoulder;
        // From (1, 0, 0) to (0, 0, 9.5) is the square root of 91.25, about 9.55, so the arm's
        // length is expected to be near 10.55.
        Assert.Equal(line.magnitude + 1, arm.localScale.y, 4);
        Assert.Equal(1, arm.localScale.x);
        Assert.Equal(0, ((shoulder + hit) / 2 - arm.position).magnitude, 4);
        Vector3 axis = arm.rotation * new Vector3(0, 1, 0), n = line.normalized;
        Assert.Equal(1, Math.Abs(axis.x * n.x + axis.y * n.y + axis.z * n.z), 4);
        // A held object that is despawned stops its arm's drawing, not the frame
        GameObject.Find("Wall").GetComponent<NetworkObject>().Despawn();
        Frames("");
    }

    [Fact]
    public void HoldingAKinematicObjectSwingsAndLettingGoStandsThePlayerUpright()
    {
        Frames("e", "");
        Assert.False(Body.isKinematic);
        Assert.False(player.GetComponent<PlayerMovement>().MovementEnabled);
        player.transform.rotation = Quaternion.Euler(20, 30, 10);
        Frames("e", "");
        Assert.True(Body.isKinematic);
        Assert.True(player.GetComponent<PlayerMovement>().MovementEnabled);
        Vector3 angles = player.transform.rotation.eulerAngles;
        Assert.Equal(0, angles.x, 3);
        Assert.Equal(30, angles.y, 3);
        Assert.Equal(0, angles.z, 3);
    }

    [Fact]
    public void SpringPullsThePlayerAndTheHoldPointTogether()
    {
        // Grab frame: only the point moves (the player is still kinematic); the next frame pulls both, with
        // Stiffness 1 and Damping 1.25, each force asked of the server, which on a host is applied once: 0.02 a frame
        Frames("e", "");
        // Here the line is (-1, 0, 9.5), about 9.552 long, so pull is about 9.052 along it; the
        // expected velocity is pull times 0.0195, about 0.1765.
        Vector3 line = new Vector3(0, 0, 9.5f) - new Vector3(1, 0, 0), pull = line.normalized * (line.magnitude - 0.5f);
        Vector3 expected = pull * (0.02f * (1 - 1.25f * 0.02f));
        Assert.Equal(0, (Body.linearVelocity - expected).magnitude, 4);
        var point = GameObject.Find("Cube(Clone)").GetComponent<Rigidbody>();
        // That makes the point's velocity about 0.3576 long, pointing back from the wall.
        Assert.Equal(0, (point.linearVelocity + pull * 0.02f + expected).magnitude, 4);
    }

    [Fact]
    public void MovementWalksThePlayerUntilItSwings()
    {
        Walk("d", 3);
        Frames("w");
        // Three frames of d at 0.1 each give x 0.3, and one frame of w gives z 0.1.
        Assert.Equal(0.3f, player.transform.position.x, 4);
        Assert.Equal(0.1f, player.transform.position.z, 4);
        Frames("e", "", "w");
        Assert.Equal(0.1f, player.transform.position.z, 4);
    }

    [Fact]
    public void PlayersAreRefusedAndObjectsWithNoNetworkObjectIgnored()
    {
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // Ten frames of a put the player at x -1, in line with the other player; ten frames of d
        // bring it back to x 0.
        Walk("a", 10);
        Frames("e");
        Walk("d", 10);
        // Plain, at z 3 between the player and the wall, has a collider but no NetworkObject, and
        // it is the nearest box ahead.
        var plain = new GameObject("Plain");
        plain.AddComponent<BoxCollider>();
        plain.transform.position = new Vector3(0, 0, 3);
        Frames("e");
        Console.SetOut(stdout);
        Assert.Contains("Grabbed: Other Player | Client ID: 0\nObject is not grabbable!\n", log.ToString().Replace("\r", ""));
        Assert.DoesNotContain("Plain", log.ToString());
        Assert.Null(GameObject.Find("Left_Arm_0"));
        Assert.Equal(4, NetworkManager.Singleton.SpawnManager.SpawnedObjects.Count);
    }

    [Fact]
    public void PlayerSwingsWhileAnyHandHoldsAKinematicObject()
    {
        // At x 1 the player is in line with the crate, which Level.Build gives no Rigidbody.
        Walk("d", 10);
        Frames("q", "");
        Assert.NotNull(GameObject.Find("Crate").GetComponent<Rigidbody>());
        Assert.True(Body.isKinematic);
        Walk("a", 10);
        Frames("e", "");
        Assert.False(Body.isKinematic);
        Frames("e", "");
        Assert.True(Body.isKinematic);
    }
}
