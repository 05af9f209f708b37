/*
 * Makes a breakable structure. Its pieces start hidden and without colliders, an Enabler trigger
 * shows them, and the first Player hit turns them into dynamic bodies, plays effects and applies
 * the structure's effect to the entity. ObstacleType None grants XP, Damage hurts and Heal
 * restores health. After the hit the pieces fade out in two waves and are destroyed, and
 * hasBeenDestroyed makes the structure ignore every later trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EntityCreator;
using DG.Tweening;
using System;

public enum StructureMaterial
{
    wood,
    stone
}

public enum ObstacleType
{
    None,
    Heal,
    Damage
}

public class Structure : MonoBehaviour
{
    public StructurePiece[] pieces;
    public StructureMaterial structureMaterial;
    public ShakeLevel shakeLevel;
    public ObstacleType obstacleType;
    public float fadePiecesDuration = 0.3f;
    public float fadePiecesDelay = 4f;
    /// <summary>
    /// Base amount for XP, damage or healing; it is multiplied in place during the hit, which the
    /// hasBeenDestroyed guard limits to once.
    /// </summary>
    public float quantity = 200;
    bool hasBeenDestroyed;

    #region Lifecycle

    /// <summary>
    /// Until the player hits, pieces are hidden with colliders off, and physics pieces are static,
    /// so nothing falls or blocks before impact.
    /// </summary>
    void Awake()
    {
        SetPiecesStatic();
        DisablePieces();
        SetPiecesMass();
        DisableColliders();
    }

    public void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (hasBeenDestroyed)
        {
            return;
        }

        // A dead entity neither reveals nor breaks the structure.
        if (Entity.instance.died)
        {
            return;
        }

        if (collider2D.gameObject.tag.Equals("Enabler"))
        {
            EnablePieces();
        }

        if (collider2D.gameObject.tag.Equals("Player"))
        {
            VFXManager.Instance.CreateVFX("Ballimpact", collider2D.ClosestPoint(transform.position));
            EnableColliders();
            SetPiecesNormal();
            CameraManager.Instance.ShakeAllCameras(shakeLevel);

            // The Player-tagged collider may sit on a child object, so the Entity is looked up on
            // the parents when it is not found directly.
            var entity = collider2D.GetComponent<Entity>();

            if (entity == null)
            {
                entity = collider2D.GetComponentInParent<Entity>();
            }

            entity.AdjustVelocity();

            // Only a falling, airborne entity blows the pieces apart: each piece gets an impulse
            // pointing from the entity to the piece, with strength impactMass.
            if (entity.isFalling && !entity.isGrounded)
            {
                foreach (var piece in pieces)
                {
                    Vector2 pos = (piece.transform.position - entity.transform.position);
                    var direction = pos.normalized;
                    piece.rb.AddForce(direction * entity.impactMass, ForceMode2D.Impulse);
                }
            }

            if (structureMaterial == StructureMaterial.wood)
            {
                // Integer Random.Range excludes its upper bound, so one of three explosion sounds
                // plays.
                EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                {
                    soundName = "WoodHouse_Explosion_" + UnityEngine.Random.Range(1, 4)
                });
            }
            else if (structureMaterial == StructureMaterial.stone)
            {
                EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                {
                    soundName = "StoneHouse_Explosion_" + UnityEngine.Random.Range(1, 4)
                });
            }

                if (obstacleType == ObstacleType.None)
                {
                EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                {
                    soundName = "XP_" + UnityEngine.Random.Range(1, 5)
                });

                // With the default 200, a discipline multiplier of 1.5 and, on the impact way, an
                // impact multiplier of 2 give 200 × 1.5 × 2 = 600 XP.
                quantity *= entity.disciplineXPMultiplier;

                if (entity.onImpactWay)
                {
                    quantity *= entity.impactxpMultiplier;
                }

                // The saved XP receives the unrounded amount; only the floating number is rounded.
                SaveController.saveController.gameSaveData.xp += quantity;

                quantity = (float)Math.Round(quantity, 0);
                NumberManager.Instance.InstantiateNumber("+ " + quantity.ToString() + "XP", entity.follower.transform.position, Color.yellow, entity.follower.transform);
            }
            else if (obstacleType == ObstacleType.Damage)
            {
                EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                {
                    soundName = "Damage_" + UnityEngine.Random.Range(1, 5)
                });

                // Example: 200 with a damage multiplier of 1.2 and a defense factor of 0.5 becomes
                // 120, which is rounded and passed to onDamage.
                quantity *= entity.disciplineDamageMultiplier;
                quantity *= entity.deffenseFactor;

                quantity = (float)Math.Round(quantity, 0);
                entity.onDamage?.Invoke(quantity);
                NumberManager.Instance.InstantiateNumber("- " + quantity.ToString() + "HP", entity.follower.transform.position, Color.red, entity.follower.transform);
            }
            else if (obstacleType == ObstacleType.Heal)
            {
                EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                {
                    soundName = "Heal_" + UnityEngine.Random.Range(1, 5)
                });

                // Healing uses the base quantity without any multiplier.
                quantity = (float)Math.Round(quantity, 0);
                entity.onHeal?.Invoke(quantity);
                NumberManager.Instance.InstantiateNumber("+ " + quantity.ToString() + "HP", entity.follower.transform.position, Color.green, entity.follower.transform);
            }

                // The fade starts for every obstacle type, and hasBeenDestroyed is set in the same
                // call, so no later trigger reaches this code.
                StartCoroutine(FadePieces(fadePiecesDelay, fadePiecesDuration));

            hasBeenDestroyed = true;
        }
    }

    #endregion

    #region Public methods

    public void EnablePieces()
    {
        foreach (var piece in pieces)
        {
            piece.gameObject.SetActive(true);
        }
    }

    public void SetPiecesMass()
    {
        foreach (var piece in pieces)
        {
            if (piece.rb != null)
            {
                piece.rb.mass = 1;
            }
        }
    }

    public void DisableColliders()
    {
        foreach (var piece in pieces)
        {
            piece.col.enabled = false;
        }
    }

    public void EnableColliders()
    {
        foreach (var piece in pieces)
        {
            piece.col.enabled = true;
        }
    }

    public void DisablePieces()
    {
        foreach (var piece in pieces)
        {
            piece.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only pieces marked hasPhysics are made static here, while SetPiecesNormal later makes every
    /// piece with a Rigidbody2D dynamic.
    /// </summary>
    public void SetPiecesStatic()
    {
        foreach (var piece in pieces)
        {
            if (piece.rb != null && piece.hasPhysics)
            {
                piece.rb.bodyType = RigidbodyType2D.Static;
            }
        }
    }

    public void SetPiecesNormal()
    {
        foreach (var piece in pieces)
        {
            if (piece.rb != null)
            {
                piece.rb.interpolation = RigidbodyInterpolation2D.Interpolate;
                piece.rb.bodyType = RigidbodyType2D.Dynamic;
            }
        }
    }

    /// <summary>
    /// With the defaults, fadeOnTouch pieces fade over 0.3 seconds right away, the rest start at 4
    /// seconds and finish at 4.3, and then all pieces are destroyed. WaitForSeconds counts scaled
    /// time, so slowed time stretches these waits.
    /// </summary>
    public IEnumerator FadePieces(float delay, float duration)
    {
        foreach (var piece in pieces)
        {
            if (piece.fadeOnTouch)
            {
                piece.spriteRenderer.DOFade(0, duration);
            }
        }

        yield return new WaitForSeconds(delay);

        foreach (var piece in pieces)
        {
            if (!piece.fadeOnTouch)
            {
                piece.spriteRenderer.DOFade(0, duration);
            }
        }

        yield return new WaitForSeconds(duration);

        DestroyPieces();
    }

    public void DestroyPieces()
    {
        foreach (var piece in pieces)
        {
            piece.DestroyPiece();
        }
    }
    #endregion
}
