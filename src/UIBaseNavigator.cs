/*
 * Confirm invokes the selected button's onClick event; moving defers entirely to the base
 * navigator.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIBaseNavigator : UINavigator<UIBaseNavigator>
{
    public override void OnConfirm()
    {
        selectedButton.onClick?.Invoke();
    }

    public override void OnMove(Vector2 input)
    {
        base.OnMove(input);
    }
}
