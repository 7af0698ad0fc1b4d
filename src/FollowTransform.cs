/*
 * Moves this object toward m_Target plus m_Offset after other updates. With no delay it snaps each
 * frame; otherwise it samples the target every delay seconds and moves toward that point at a
 * random speed between half and full speed.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
    public Transform m_Target;
    public Vector3 m_Offset;

    float minSpeed => speed * 0.5f;
    public float speed = 1f;
    public float delay;
    float internalDelay;

    Vector3 targetPos = Vector3.zero;

    public void LateUpdate()
    {
        if (delay <= 0f)
        {
            transform.position = m_Target.position + m_Offset;
            return;
        }

        internalDelay += Time.deltaTime;
        if (internalDelay > delay)
        {
            // Subtracting, rather than zeroing, keeps leftover time so samples don't drift.
            internalDelay -= delay;
            targetPos = m_Target.position + m_Offset;
        }

        transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * Random.Range(minSpeed, speed));
    }
}
