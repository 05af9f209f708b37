/*
 * Supplies the Initialize that CommicController calls when the comic scene starts.
 */
using UnityEngine;

public class UICommic : MonoBehaviour
{
    public void Initialize()
    {
    }
}
