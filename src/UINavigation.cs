using UnityEngine;

/// <summary>
/// A navigable element: its neighbours by direction, and whether a cursor holds it.
/// </summary>
public class UINavigation<T> : MonoBehaviour
{
    public bool isSelected;

    [Header("Neighbours")]
    public GameObject up;
    public GameObject down;
    public GameObject left;
    public GameObject right;
    public GameObject upLeft;
    public GameObject upRight;
    public GameObject downLeft;
    public GameObject downRight;

    public void Register()
    {
        isSelected = true;
    }

    public void Unregister()
    {
        isSelected = false;
    }

    /// <summary>
    /// Returns the neighbour for "Up", "Down", "Left", "Right", "UpLeft", "UpRight", "DownLeft" or
    /// "DownRight", or null when none is set.
    /// </summary>
    public GameObject GetNextNavigationObject(string direction)
    {
        switch (direction)
        {
            case "Up": return up;
            case "Down": return down;
            case "Left": return left;
            case "Right": return right;
            case "UpLeft": return upLeft;
            case "UpRight": return upRight;
            case "DownLeft": return downLeft;
            case "DownRight": return downRight;
            default: return null;
        }
    }
}
