using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using Xunit;

public class GrabberTests
{
    [Fact]
    public void SpawnGivesThePlayerAFrozenRigidbodyAndANetworkRigidbody()
    {
        var player = new GameObject("Player");
        var grabber = player.AddComponent<Grabber>();
        grabber.player = player;
        player.AddComponent<NetworkObject>().SpawnAsPlayerObject(0);

        var rb = player.GetComponent<Rigidbody>();
        Assert.NotNull(rb);
        Assert.Equal(RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ, rb.constraints);
        Assert.NotNull(player.GetComponent<NetworkRigidbody>());
    }
}
