using UnityEngine;
using Unity.Netcode;

// Walks the player with W, A, S, D; Grabber turns it off while the player swings
public class PlayerMovement : NetworkBehaviour
{
    [SerializeField] public float speed = 5;

    public bool MovementEnabled = true;

    void Update()
    {
        if (!IsOwner || !MovementEnabled)
        {
            return; // Only player owner can move it, and not while swinging
        }

        // At speed 5 and a 0.02 s frame a step is 0.1; keys held together add up.
        float step = speed * Time.deltaTime;
        if (Input.GetKey("w"))
        {
            // Moves the transform along the player's own facing, not its Rigidbody.
            transform.position += transform.forward * step;
        }
        if (Input.GetKey("s"))
        {
            transform.position -= transform.forward * step;
        }
        if (Input.GetKey("d"))
        {
            transform.position += transform.right * step;
        }
        if (Input.GetKey("a"))
        {
            transform.position -= transform.right * step;
        }
    }
}
