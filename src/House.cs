/*
 * Manages a house's Piece children. The Grab All Pieces menu gathers them, makes them kinematic
 * and stores their original pose, and Awake gives each a hidden marker. Explode releases the
 * pieces, shows the markers and sets the collect target. Restore empties every entity's collected
 * list and resets each piece.
 */
using System.Collections.Generic;
using UnityEngine;

public class House : MonoBehaviour
{
    public List<Piece> pieces = new List<Piece>();

    public float m_ExplosionForce = 10f;
    public float m_ExplosionRadius = 5f;

    [Header("Explosion")]
    public Transform m_ExplosionTransform;

    [Header("Prefabs")]
    public GameObject m_HouseMarker;

    [ContextMenu("Grab All Pieces")]
    public void GrabAllPieces()
    {
        pieces.Clear();
        GetComponentsInChildren(pieces);
        foreach (Piece piece in pieces)
        {
            piece.m_Rigidbody = piece.GetComponent<Rigidbody>();
            piece.m_Collider = piece.GetComponent<MeshCollider>();
            piece.m_Rigidbody.isKinematic = true;
            // Non-kinematic rigidbodies need convex mesh colliders, which Explode relies on.
            piece.m_Collider.convex = true;
            piece.originalPos = piece.transform.position;
            piece.originalRot = piece.transform.rotation;
        }
    }

    public void Awake()
    {
        foreach (Piece piece in pieces)
        {
            // The marker is parented to the piece and then zeroed locally, so it sits at the piece
            // origin.
            GameObject go = Instantiate(m_HouseMarker, piece.transform, true);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            piece.m_Minimap = go.GetComponent<MeshRenderer>();
            piece.m_Minimap.enabled = false;
        }
    }

    [ContextMenu("Explode")]
    public void Explode()
    {
        int score = 0;
        foreach (Piece piece in pieces)
        {
            // Null or unprepared pieces are skipped, and their score doesn't count toward the
            // target.
            if (piece != null && piece.m_Rigidbody != null)
            {
                piece.m_Rigidbody.isKinematic = false;
                piece.m_Rigidbody.AddForce(Vector3.up * 10f);
                piece.m_Rigidbody.AddExplosionForce(m_ExplosionForce, transform.position, m_ExplosionRadius);
                piece.m_Minimap.enabled = true;
                score += piece.m_Score;
            }
        }
        // The target is a quarter of the released score: pieces worth 10, 20 and 30 give 60, and
        // the target is 15.
        MainManager.Instance.TotalCollectAmount = Mathf.RoundToInt(score * 0.25f);
        MainManager.Instance.CollectAmount = 0;
        // After one second, objects on layer 12 stop colliding with one another; Restore turns
        // this back on.
        Invoke("DisableCollision", 1f);
    }

    public void DisableCollision()
    {
        Physics.IgnoreLayerCollision(12, 12, true);
    }

    [ContextMenu("Restore")]
    public void Restore()
    {
        foreach (Entity ent in MainManager.Instance.entities)
        {
            ent.collectedPieces.Clear();
        }

        foreach (Piece piece in pieces)
        {
            piece.Reset();
        }

        Physics.IgnoreLayerCollision(12, 12, false);
    }
}
