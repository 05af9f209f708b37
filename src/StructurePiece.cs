/*
 * Holds a structure piece's body, collider and sprite references, filling any missing one from its
 * own GameObject, and removes the piece one frame after DestroyPiece is called.
 */
using System.Collections;
using UnityEngine;

public class StructurePiece : MonoBehaviour
{
    public bool hasPhysics = true;
    public bool fadeOnTouch;
    public Rigidbody2D rb;
    public Collider2D col;
    public SpriteRenderer spriteRenderer;
    Vector3 startScale;

    #region Lifecycle

    void Awake()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }

        if (col == null)
        {
            col = GetComponent<Collider2D>();
        }

        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        startScale = transform.localScale;
    }
    #endregion

    #region Public methods

    public void DestroyPiece()
    {
        StartCoroutine(Destroy());
    }

    /// <summary>
    /// This parameterless coroutine does not clash with Object.Destroy(Object), which the call
    /// inside resolves to through its argument.
    /// </summary>
    IEnumerator Destroy()
    {
        yield return null;
        Destroy(this.gameObject);
    }
    #endregion
}
