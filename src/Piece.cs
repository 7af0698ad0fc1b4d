/*
 * Handles a loose physics piece whose score depends on its rendered size, and that score also sets
 * its mass and how long it takes to return home. Collisions with objects on layer 10 pass the
 * piece to that object's Entity. The first hit on layer 14 while the piece still shows on the
 * minimap lowers the manager's total by half the piece's score. Reset moves the piece back to its
 * starting pose.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody), typeof(MeshCollider))]
public class Piece : MonoBehaviour
{
    public Rigidbody m_Rigidbody;
    public MeshRenderer m_Renderer;
    public MeshCollider m_Collider;
    public MeshRenderer m_Minimap;
    public Vector3 originalPos;
    public Quaternion originalRot;

    public int m_Score;
    public bool m_Removed;

    public void Awake()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Collider = GetComponent<MeshCollider>();
        m_Renderer = GetComponent<MeshRenderer>();

        originalPos = transform.position;
        originalRot = transform.rotation;

        // The score is the squared length of the bounds size, with a floor of 10. For example, a
        // size of (2, 3, 1) gives 14, which means a mass of 1.4 and a return tween of 1.4 seconds.
        m_Score = Mathf.Max(10, (int)(m_Renderer.bounds.size.sqrMagnitude));

        m_Rigidbody.mass = m_Score * 0.1f;
    }

    public void Reset()
    {
        transform.DOMove(originalPos, m_Score * 0.1f);
        transform.DORotateQuaternion(originalRot, m_Score * 0.1f);
        m_Rigidbody.isKinematic = true;
        m_Collider.enabled = true;
        m_Minimap.enabled = false;

        m_Removed = false;
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.gameObject.layer == 10)
        {
            collision.collider.gameObject.GetComponent<Entity>().GrabPiece(this);
            m_Minimap.enabled = false;
        }
        else if (collision.collider.gameObject.layer == 14 && !m_Removed)
        {
            if (m_Minimap.enabled)
            {
                // For example, a score of 14 removes 7, and m_Removed stops the same piece from
                // being counted twice.
                MainManager.Instance.TotalCollectAmount -= Mathf.RoundToInt(m_Score * 0.5f);
                m_Removed = true;
                m_Minimap.enabled = false;
            }
        }
    }

    public void OnCollisionExit(Collision collision)
    {
        if (collision.collider.gameObject.layer == 10)
        {
            collision.collider.gameObject.GetComponent<Entity>().RemovePiece(this);
        }
    }

    public void GrabPiece()
    {
        m_Minimap.enabled = false;
    }
}
