/*
 * Holds one string that DevicesHub uses as a key in its players map.
 */
using UnityEngine;

public class ComponentTag : MonoBehaviour
{
    public string componentTag;
}
