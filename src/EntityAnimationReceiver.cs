/*
 * Empty handlers for the FootR, FootL and Land animation events.
 */
using UnityEngine;

public class EntityAnimationReceiver : MonoBehaviour
{
    public void FootR()
    {
    }

    public void FootL()
    {

    }

    public void Land()
    {
        
    }
}
