/*
 * Binds one input device to its own InputActions instance and lets other code subscribe to that
 * instance's UI and gameplay events through paired register and unregister methods. Initialize
 * must run first: it records the map type, builds the instance for the device and sets
 * hasInitialized, which every register and unregister method checks before touching inputActions.
 * Enable and Disable act on whichever map actionMapType names, and SwitchActionMap changes that
 * choice. The instance is disposed on disable, on destroy and when Initialize runs again.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class InputHandler : MonoBehaviour
{
    [HideInInspector] public InputDevice inputDevice;
    [HideInInspector] public string deviceType;

    /// <summary>
    /// Until Initialize sets this, register and unregister calls return without effect, so
    /// subscriptions made earlier are silently lost.
    /// </summary>
    public bool hasInitialized = false;
    public InputActions InputActions => inputActions;

    private InputActions inputActions;
    private ActionMapType actionMapType;

    private void OnDestroy()
    {
        if (inputActions != null)
        {
            inputActions.Dispose();
        }
    }

    /// <summary>
    /// Disposing here too releases the instance whenever the component is turned off, not only when
    /// it is destroyed.
    /// </summary>
    private void OnDisable()
    {
        if (inputActions != null)
        {
            inputActions.Dispose();
        }
    }

    public void Initialize(InputDevice assignedDevice, ActionMapType actionMapType)
    {
        this.actionMapType = actionMapType;

        // A second Initialize disposes the previous instance and builds a new one, so handlers
        // subscribed to the old instance's events are not carried over and must be registered
        // again.
        if (hasInitialized)
        {
            inputActions.Dispose();
        }

        inputDevice = assignedDevice;
        // The instance is created for this device only, and the map given here is the one Enable
        // and Disable act on until SwitchActionMap picks another.
        inputActions = new InputActions(inputDevice);

        InputActions.SwitchActionMap(actionMapType);

        hasInitialized = true;

        // The first matching type wins; a device of none of these types leaves deviceType as it
        // was.
        if (inputDevice is Keyboard)
        {
            deviceType = "Keyboard";
        }

        else if (inputDevice is Joystick)
        {
            deviceType = "Joystick";
        }

        else if (inputDevice is Gamepad)
        {
            deviceType = "Gamepad";
        }
    }

    #region UI ACTIONS REGISTRATION

    public void RegisterUIMoveAction(Action<Vector2> action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIMove += action;
    }

    public void UnregisterUIMoveAction(Action<Vector2> action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIMove -= action;
    }

    public void RegisterUIButtonSouthAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIButtonSouthPressed += action;
    }

    public void RegisterUIButtonQuitAction(Action action)
    {
        if (!hasInitialized) return;
        inputActions.OnUIButtonQuitPressed += action;
    }

    public void UnregisterUIButtonQuitAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIButtonQuitPressed -= action;
    }

    public void UnregisterUIButtonSouthAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIButtonSouthPressed -= action;
    }

    public void RegisterUIButtonEastAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIButtonEastPressed += action;
    }

    public void UnregisterUIButtonEastAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnUIButtonEastPressed -= action;
    }

    #endregion

    #region GAMEPLAY ACTIONS REGISTRATION

    public void RegisterGameplayMoveAction(Action<Vector2> action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayMove += action;
    }

    public void UnregisterGameplayMoveAction(Action<Vector2> action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayMove -= action;
    }

    /// <summary>
    /// Subscribes to the gameplay south-button event, the one UnregisterGameplayButtonSouthAction
    /// removes from.
    /// </summary>
    public void RegisterGameplayConfirmAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayButtonSouthPressed += action;
    }

    public void UnregisterGameplayButtonSouthAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayButtonSouthPressed -= action;
    }

    public void RegisterGameplayButtonEastAction(Action action)
    {
        if (!hasInitialized) return;
        inputActions.OnGameplayButtonEastPressed += action;
    }

    public void RegisterGameplayButtonQuitAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayButtonQuitPressed += action;
    }

    public void UnregisterGameplayButtonQuitAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayButtonQuitPressed -= action;
    }

    public void UnregisterGameplayButtonEastAction(Action action)
    {
        if (!hasInitialized) return;

        inputActions.OnGameplayButtonEastPressed -= action;
    }

    #endregion

    /// <summary>
    /// Has no initialization guard, so Initialize must have run first; Enable and Disable follow
    /// the new map from here on.
    /// </summary>
    public void SwitchActionMap(ActionMapType mapType)
    {
        inputActions.SwitchActionMap(mapType);
        actionMapType = mapType;
    }

    /// <summary>
    /// Acts on the map chosen in Initialize or by the latest SwitchActionMap.
    /// </summary>
    public void Enable()
    {
        // Checks the device, not hasInitialized, so a handler initialized with a null device does
        // nothing here.
        if (inputDevice == null)
        {
            return;
        }

        // Any map type other than Gameplay falls to the UI map.
        if (actionMapType == ActionMapType.Gameplay)
        {
            inputActions.gameplayActionMap.Enable();
        }

        else
        {
            inputActions.uiActionMap.Enable();
        }
    }

    public void Disable()
    {
        if (inputDevice == null)
        {
            return;
        }

        // Only the map currently recorded in actionMapType is disabled.
        if (actionMapType == ActionMapType.Gameplay)
        {
            inputActions.gameplayActionMap.Disable();
        }

        else
        {
            inputActions.uiActionMap.Disable();
        }
    }
}
