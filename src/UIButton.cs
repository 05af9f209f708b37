/*
 * Navigable button whose optional reference marks where a navigator cursor sits.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIButton : UINavigation<UIButton>
{
    public Transform reference;

    public UnityEvent onClick;
}
