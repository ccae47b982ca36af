/*
 * Runs a timed shield: setShield shows the renderer and starts a countdown that Update advances
 * each frame, hiding it through resetShield after five seconds, and isSetted reports whether it is
 * up.
 */
using UnityEngine;

public class PlayerShieldCTRL : MonoBehaviour
{
    private bool iAmActive;
    private Transform myTransform;
    private float counter;

    public void Start()
    {
        myTransform = transform;
    }

    public void Update()
    {
        if (iAmActive)
        {
            counter += Time.deltaTime;
            if (counter >= 5)
            {
                resetShield();
            }
        }
    }

    public void setShield()
    {
        iAmActive = true;
        myTransform.GetComponent<Renderer>().enabled = true;
        // Calling setShield while the shield is already up restarts the full five seconds.
        counter = 0;
    }

    public void resetShield()
    {
        counter = 0;
        iAmActive = false;
        myTransform.GetComponent<Renderer>().enabled = false;
    }

    public bool isSetted()
    {
        return iAmActive;
    }
}
