using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class CreatePrimitive : MonoBehaviour
{
    bool switchblab = false;

    // Update is called once per frame
    public void Update()
    {
        //... if the player presses the q key...
        if (Input.GetKeyDown("q") && switchblab == false)
        {
            // GetKeyDown is true only on the press frame, so this flag defers the spawn to the
            // following frame, giving one sphere per press.
            switchblab = true;
        }
        else if (!Input.GetKeyDown("q") && switchblab == true)
        {
            switchblab = false;
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.position = transform.position;
            go.transform.localRotation = transform.rotation;
            go.AddComponent<Rigidbody>();
            go.rigidbody.isKinematic = false;
            go.rigidbody.useGravity = true;
            //... shoot the game object forward, (0,0,1000) is just about right.
            go.rigidbody.AddRelativeForce(0, 0, 1000);
        }
    }
}
