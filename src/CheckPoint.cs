/*
 * Marks a place in the scene by a numeric id; Scenes builds ids 0 and 1.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    public int checkPointId;
}
