/*
 * Lets the owning player latch a left or right arm onto a networked object under the camera's aim,
 * then pulls player and object together with a spring-damper force. Key presses in Update send
 * server RPCs. The server spawns an arm cube and a small hit-point cube jointed to the hit object,
 * then a client RPC makes every client record them in RenderArm; the grabbing client also records
 * them in Arms and Holding. While running as server, Update broadcasts RPCs every frame that
 * re-stretch each arm and recompute whether the player body is kinematic. Detaching goes through a
 * server RPC that notifies clients and then despawns both cubes.
 */
using Unity.Services.Multiplayer;
using Unity.Services.Authentication;
using Unity.Services.Core;
using System;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using TMPro;
using Unity.Collections;
using System.Collections.Generic;
using Unity.Netcode.Transports.UTP;
using Unity.Netcode.Components;

// Requires Unity Netcode
public class Grabber : NetworkBehaviour
{
    /// <summary>
    /// Sideways distance of each hand from the player centre; it is also the arm's thickness and
    /// its extra visual length.
    /// </summary>
    [SerializeField] public float armSize = 1;
    /// <summary>
    /// Stiffness scales the pull per unit of stretch beyond freeLength, and Damping scales how
    /// strongly the relative velocity of player and hook point is opposed.
    /// </summary>
    [SerializeField] public float Stiffness = 1;
    [SerializeField] public float Damping = 1.25f;
    [SerializeField] public float freeLength = 0.5f;
    [SerializeField] public PlayerMovement playerMovement;
    [SerializeField] public Camera playerCamera;
    [SerializeField] public GameObject player;
    [SerializeField] public GameObject prefabCube;

    private Ray RayOrigin;
    private RaycastHit HitInfo;
    /// <summary>
    /// Keyed "Left_&lt;clientId&gt;" or "Right_&lt;clientId&gt;", holding the arm, hit point, held
    /// object and owning player object in that order; every client keeps this so it can draw every
    /// player's arms.
    /// </summary>
    private Dictionary<string, NetworkObject[]> RenderArm = new Dictionary<string, NetworkObject[]>();
    /// <summary>
    /// Only the local player's arms, keyed "Left" or "Right" with the arm and hit point; a present
    /// key means that side is attached, which Update checks before attaching or detaching.
    /// </summary>
    private Dictionary<string, GameObject[]> Arms = new Dictionary<string, GameObject[]>();
    /// <summary>
    /// Per side, the held object's Rigidbody.isKinematic at grab time, read by
    /// UpdateKinematicClientRpc.
    /// </summary>
    private Dictionary<string, bool> Holding = new();

    private Rigidbody playerRb;
    /// <summary>
    /// Latch set when a press has triggered an attach or detach and cleared on key release, so one
    /// press fires one action and cannot attach and detach in the same frame.
    /// </summary>
    private bool once;
    /// <summary>
    /// Cached at spawn and compared with sender ids in the client RPCs to tell whether an arm
    /// belongs to this player.
    /// </summary>
    private ulong localClientId;


    /// <summary>
    /// Ensures the player has a Rigidbody that can only yaw and is synced by NetworkRigidbody;
    /// playerRb must be set here before the per-frame RPCs use it.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        playerRb = player.GetComponent<Rigidbody>();
        if (playerRb == null)
        {
            playerRb = player.AddComponent<Rigidbody>();
        }
        playerRb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        player.AddComponent<NetworkRigidbody>();

        localClientId = NetworkManager.Singleton.LocalClientId;
    }

    /// <summary>
    /// Runs on the server; the sender id comes from rpcParams, not from the caller's arguments, and
    /// hitObjectID must be a spawned id or the lookup throws.
    /// </summary>
    [ServerRpc]
    private void createArmsServerRpc(ulong hitObjectID, Vector3 hitPos, bool use_left, ServerRpcParams rpcParams = default)
    {
        //find gameObject using NetworkObject
        var hitObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[hitObjectID].gameObject;
        ulong id = rpcParams.Receive.SenderClientId;

        //Debug + Logic
        Debug.Log("Grabbed: "+hitObject.name+" | Client ID: "+id);
        // Refusing these tags keeps arms off players and editor-only objects.
        if (hitObject.tag == "EditorOnly" || hitObject.tag == "Player")
        {
            Debug.LogWarning("Object is not grabbable!");
            return;
        }

        // A body is added when missing so the FixedJoint has something to connect to; a newly
        // added body is not kinematic.
        var rb = hitObject.GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb =hitObject.AddComponent<Rigidbody>();
        }
        // Spawned at its default pose; UpdateArmVisualClientRpc sets its position, rotation and
        // scale later.
        GameObject arm = NetworkManager.Singleton.SpawnManager.InstantiateAndSpawn(prefabCube.GetComponent<NetworkObject>()).gameObject;

        GameObject pointWithJoint;

        // Both branches do the same steps; the side only travels on as the use_left flag.
        if (use_left)
        {
            // A 0.1-scale copy of the cube at the exact hit point, fixed to the object so it moves
            // with it and serves as the hook for the spring.
            pointWithJoint = Instantiate(prefabCube, hitPos, Quaternion.identity);
            pointWithJoint.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            pointWithJoint.GetComponent<NetworkObject>().Spawn();
            pointWithJoint.AddComponent<FixedJoint>().connectedBody = rb;
            // Passing isKinematic tells the grabbing client whether it hooked onto an immovable
            // object.
            createVisualClientRpc(arm.GetComponent<NetworkObject>().NetworkObjectId, pointWithJoint.GetComponent<NetworkObject>().NetworkObjectId, hitObjectID, id, use_left, hitObject.GetComponent<Rigidbody>().isKinematic);
            return;
        }else
        {
            pointWithJoint = Instantiate(prefabCube, hitPos, Quaternion.identity);
            pointWithJoint.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            pointWithJoint.GetComponent<NetworkObject>().Spawn();
            pointWithJoint.AddComponent<FixedJoint>().connectedBody = rb;
            createVisualClientRpc(arm.GetComponent<NetworkObject>().NetworkObjectId, pointWithJoint.GetComponent<NetworkObject>().NetworkObjectId, hitObjectID, id, use_left, hitObject.GetComponent<Rigidbody>().isKinematic);
        }
    }

    /// <summary>
    /// The client RPC is sent before the despawns because removeArmClientRpc reads the arm's name
    /// from SpawnedObjects.
    /// </summary>
    [ServerRpc]
    private void removeArmServerRpc(ulong armID, ulong pointID, ServerRpcParams rpcParams = default)
    {
        ulong id = rpcParams.Receive.SenderClientId;

        NetworkObject armPart = NetworkManager.Singleton.SpawnManager.SpawnedObjects[armID];
        NetworkObject hitPoint = NetworkManager.Singleton.SpawnManager.SpawnedObjects[pointID];

        removeArmClientRpc(armID, id);
        armPart.Despawn();
        hitPoint.Despawn();
    }

    /// <summary>
    /// Applies the vector as a force to the object's Rigidbody, returning quietly when the id is
    /// unknown or the object has no body.
    /// </summary>
    [ServerRpc]
    private void requestVelocityForceServerRpc(ulong gameObjID, Vector3 velocity)
    {
        if (!IsServer)
        {
            return;
        }
        if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(gameObjID))
        {
            return;
        }
        NetworkObject gameObj = NetworkManager.Singleton.SpawnManager.SpawnedObjects[gameObjID];
        if (gameObj == null)
        {
            return;
        }

        //Apply Force
        GameObject actualObject = gameObj.gameObject;
        if (actualObject.GetComponent<Rigidbody>() != null)
        {
            actualObject.GetComponent<Rigidbody>().AddForce(velocity);
        }
    }
    
    /// <summary>
    /// The side comes from the name prefix set in createVisualClientRpc, e.g. "Left_Arm_3" gives
    /// "Left" and key "Left_3".
    /// </summary>
    [ClientRpc]
    private void removeArmClientRpc(ulong armID, ulong id)
    {
        bool use_left = NetworkManager.Singleton.SpawnManager.SpawnedObjects[armID].name.Split("_")[0] == "Left";

        //Remove from list on clients
        string armKey = (use_left ? "Left" : "Right") + "_" + id.ToString();
        RenderArm.Remove(armKey);

        // Only the owner drops its Arms and Holding entries, which lets that side attach again and
        // changes the kinematic result.
        if (localClientId == id)
        {
            Arms.Remove(use_left ? "Left" : "Right");
            Holding.Remove(use_left ? "Left" : "Right");
        }
    }

    [ClientRpc]
    private void createVisualClientRpc(ulong armID, ulong pointID, ulong holdID, ulong id, bool use_left, bool isKinematic)
    {
        if (!IsClient)
        {
            return;
        }
        NetworkObject arm = NetworkManager.Singleton.SpawnManager.SpawnedObjects[armID];
        NetworkObject hitPoint = NetworkManager.Singleton.SpawnManager.SpawnedObjects[pointID];
        NetworkObject hold = NetworkManager.Singleton.SpawnManager.SpawnedObjects[holdID];
        NetworkObject playerObj = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(id);

        // The "<Side>_Arm_<clientId>" format is what later code splits to recover side and owner.
        arm.name = (use_left ? "Left" : "Right") +"_Arm_"+id.ToString();

        // Stripping collider and physics makes the arm visual only, so it neither pushes the
        // player nor blocks the raycast; the hit point keeps its Rigidbody, whose velocity Update
        // reads.
        Destroy(arm.gameObject.GetComponent<BoxCollider>());
        Destroy(arm.gameObject.GetComponent<NetworkRigidbody>());
        Destroy(arm.gameObject.GetComponent<Rigidbody>());
        Destroy(hitPoint.gameObject.GetComponent<BoxCollider>());

        //Deal with Updating Arms
        string armKey = arm.name.Split("_")[0] + "_" + arm.name.Split("_")[2];
        // Dictionary.Add throws on an existing key, so a side must be removed before it can be
        // attached again.
        RenderArm.Add(armKey, new NetworkObject[] {arm, hitPoint, hold, playerObj});
        
        if (localClientId == id)
        {
            Arms.Add(use_left ? "Left" : "Right", new GameObject[] { arm.gameObject, hitPoint.gameObject });
            Holding.Add(use_left ? "Left" : "Right", isKinematic);
        }
    }
    
    /// <summary>
    /// Worked example: player at the origin facing +Z with armSize 1, left arm starts at (1,0,0); a
    /// hit point at (1,0,5) gives length 5+1=6 and centre (1,0,2.5), and LookAt followed by the -90
    /// X turn lays the cube's local Y along the arm.
    /// </summary>
    [ClientRpc]
    private void UpdateArmVisualClientRpc() // Called on all clients, so we do not need to check for IsClient
    {
        foreach (KeyValuePair<string, NetworkObject[]> pair in RenderArm)
        {
            NetworkObject[] parts = pair.Value;
            // Despawned parts compare equal to null and are skipped rather than removed.
            if (parts[0] == null || parts[1] == null || parts[2] == null || parts[3] == null)
            {
                continue;
            }

            var arm = parts[0].gameObject;
            var hitPoint = parts[1].gameObject;
            var playerObject = parts[3].gameObject;

            bool use_left = arm.name.Split("_")[0] == "Left";
            Vector3 arm_start = playerObject.transform.position; // Sync with server  
            Vector3 offset = playerObject.transform.right * (use_left ? armSize : -armSize);
            arm_start += offset;

            Vector3 hitPos = hitPoint.transform.position; // Sync with server

            arm.transform.localScale = new Vector3(armSize, (hitPos - arm_start).magnitude+armSize, armSize);
            arm.transform.position = (arm_start + hitPos) / 2;
            arm.transform.LookAt(hitPos);
            arm.transform.Rotate(-90, 0, 0);
        }
    }

    /// <summary>
    /// The body is kinematic, with movement enabled, when no side is attached or every attached
    /// side holds a non-kinematic object; only a hold on a kinematic object makes it dynamic so it
    /// swings. For example, left holding a kinematic wall (true) fails every clause, so the body
    /// goes dynamic and movement turns off.
    /// </summary>
    [ClientRpc]
    private void UpdateKinematicClientRpc(ulong id)
    {
        playerRb.isKinematic = (Holding.ContainsKey("Left") && !Holding.ContainsKey("Right") && !Holding["Left"]) || 
        (Holding.ContainsKey("Right") && !Holding.ContainsKey("Left") && !Holding["Right"]) || 
        (Holding.ContainsKey("Left") && Holding.ContainsKey("Right") && !Holding["Right"] && !Holding["Left"]) || 
        (!Holding.ContainsKey("Right") && !Holding.ContainsKey("Left"));
        playerMovement.MovementEnabled = playerRb.isKinematic;
        if (playerRb.isKinematic)
        {
            // Keeping only yaw clears any tilt from swinging before walking resumes.
            player.transform.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y, 0);
        }
    }

    /// <summary>
    /// The server broadcasts the visual and kinematic updates each frame; after that, only the
    /// owner reads input.
    /// </summary>
    void Update()
    {
        if (IsServer)
        {   
            UpdateArmVisualClientRpc(); //Telling the Client to update local client value on the server
            UpdateKinematicClientRpc(localClientId); // Telling the Client to update the isKinematic value of the Player
        }
        if (!IsOwner)
        {
            return; // Only player owner can control it (No other clients)
        }

        /*
        Here contain of all the input from player
        */
        if (Physics.Raycast(playerCamera.transform.position, playerCamera.transform.forward, out HitInfo, 100.0f) && !once)
        {
            // E attaches the left side and Q the right, each only if that side is free and the hit
            // object is networked.
            if (Input.GetKeyDown("e"))
            {
                if (!Arms.ContainsKey("Left"))
                {
                    if (HitInfo.collider.gameObject.GetComponent<NetworkObject>())
                    {
                        createArmsServerRpc(HitInfo.collider.gameObject.GetComponent<NetworkObject>().NetworkObjectId, HitInfo.point, true);
                        once = true;
                    }
                }
            }
            if (Input.GetKeyDown("q"))
            {
                if (!Arms.ContainsKey("Right"))
                {
                    if (HitInfo.collider.gameObject.GetComponent<NetworkObject>())
                    {
                        createArmsServerRpc(HitInfo.collider.gameObject.GetComponent<NetworkObject>().NetworkObjectId, HitInfo.point, false);
                        once = true;
                    }
                }
            }
        }
        
        // Detach runs after attach in the same frame, so the latch set by an attach stops the same
        // press from detaching.
        if (Input.GetKeyDown("e"))
        {
            if (Arms.ContainsKey("Left") && !once)
            {
                removeArmServerRpc(Arms["Left"][0].GetComponent<NetworkObject>().NetworkObjectId, Arms["Left"][1].GetComponent<NetworkObject>().NetworkObjectId);
                once = true;
            }
        }
        if (Input.GetKeyDown("q"))
        {
            if (Arms.ContainsKey("Right") && !once)
            {
                removeArmServerRpc(Arms["Right"][0].GetComponent<NetworkObject>().NetworkObjectId, Arms["Right"][1].GetComponent<NetworkObject>().NetworkObjectId);
                once = true;
            }
        }

        // Releasing either key re-arms both keys.
        if (Input.GetKeyUp("e") || Input.GetKeyUp("q"))
        {
            once = false;
        }


        // Spring-damper: with Stiffness 1, freeLength 0.5 and the hook 3 units from the hand, the
        // pull is 2.5 toward the hook; closing at 2 m/s with Damping 1.25 adds 2.5 against that
        // motion.
        if (Arms.ContainsKey("Left"))
        {
            GameObject[] objects = Arms["Left"];
            var arm = objects[0];
            var holdPoint = objects[1];

            if (holdPoint != null && arm != null) {
                Vector3 anchorPos = player.transform.position;

                //Offsetting so it does rotate around where the hand is located
                Vector3 offset = player.transform.right * armSize;
                anchorPos += offset;

                //Stiffness + Damping
                var distance = holdPoint.transform.position - anchorPos; // Hand position and hook position
                var distancePlayer = distance.magnitude;
                Vector3 v = distance.normalized * Stiffness * (distancePlayer - freeLength);

                //Damping
                Vector3 damping = -(player.GetComponent<Rigidbody>().linearVelocity-holdPoint.GetComponent<Rigidbody>().linearVelocity)*Damping;
                
                //Sum of forces
                Vector3 result = v + damping;
                
                // Player and hook point get equal and opposite forces, both applied through the
                // server.
                requestVelocityForceServerRpc(holdPoint.GetComponent<NetworkObject>().NetworkObjectId, -result); // Because source of all
                requestVelocityForceServerRpc(player.GetComponent<NetworkObject>().NetworkObjectId, result);

                if (!IsServer) // On a host the request has applied it already
                {
                    holdPoint.GetComponent<Rigidbody>().AddForce(-result);
                    player.GetComponent<Rigidbody>().AddForce(result);
                }
            }
        }
        // Mirrors the left side, with the hand offset by -armSize along the player's right.
        if(Arms.ContainsKey("Right"))
        {
            GameObject[] objects = Arms["Right"];
            var arm = objects[0];
            var holdPoint = objects[1];

            if (holdPoint != null && arm != null) {
                Vector3 anchorPos = player.transform.position;

                //Offsetting so it does rotate around where the hand is located
                Vector3 offset = player.transform.right * -armSize;
                anchorPos += offset;

                //Stiffness + Damping
                var distance = holdPoint.transform.position - anchorPos; // Hand position and hook position
                var distancePlayer = distance.magnitude;
                Vector3 v = distance.normalized * Stiffness * (distancePlayer - freeLength);

                //Damping
                Vector3 damping = -(player.GetComponent<Rigidbody>().linearVelocity-holdPoint.GetComponent<Rigidbody>().linearVelocity)*Damping;
                
                //Sum of forces
                Vector3 result = v + damping;
                
                requestVelocityForceServerRpc(holdPoint.GetComponent<NetworkObject>().NetworkObjectId, -result); // Because source off all?
                requestVelocityForceServerRpc(player.GetComponent<NetworkObject>().NetworkObjectId, result);

                if (!IsServer) // On a host the request has applied it already
                {
                    holdPoint.GetComponent<Rigidbody>().AddForce(-result);
                    player.GetComponent<Rigidbody>().AddForce(result);
                }
            }
        }
    }
}
