/*
 * Gives one input device its own UI and gameplay action maps, binds them by whether it is a
 * joystick, gamepad or keyboard, and republishes their callbacks as plain C# events. The
 * constructor builds both maps, subscribes the private handlers and restricts the maps to the
 * assigned device, but it enables neither map. SwitchActionMap must be called to turn one on, and
 * it keeps the other off. Dispose reverses the setup: it disables both maps, detaches the handlers
 * and disposes the maps.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputActions : IDisposable
{
    public InputDevice assignedDevice;    // Device Assigned to this instance
    public InputActionMap uiActionMap;                    // UI ActionMap per device
    public InputActionMap gameplayActionMap;              // Gameplay ActionMap per device

    // UI
    InputAction uiMoveAction, uiButtonSouthAction, uiButtonEastAction, uiButtonQuitAction;

    // Gameplay
    InputAction gameplayMoveAction, gameplayButtonSouth, gameplayButtonEast, gameplayButtonQuitAction;

    /// <summary>
    /// Raised from the UI map's callbacks, so these fire only while the UI map is enabled.
    /// </summary>
    public event Action OnUIButtonSouthPressed, OnUIButtonQuitPressed, OnUIButtonEastPressed;
    public event Action<Vector2> OnUIMove;

    /// <summary>
    /// Raised from the gameplay map's callbacks, so these fire only while the gameplay map is
    /// enabled.
    /// </summary>
    public event Action OnGameplayButtonSouthPressed, OnGameplayButtonQuitPressed, OnGameplayButtonEastPressed;
    public event Action<Vector2> OnGameplayMove;

    public InputActions(InputDevice device)
    {
        assignedDevice = device;

        // Create UI and Gameplay ActionMaps
        uiActionMap = new InputActionMap("UI_" + device.name);
        // Map names embed the device name, so a device named X yields maps UI_X and Gameplay_X.
        // Move is a Value action that yields a Vector2, and the three others are Button actions
        // that perform on press.
        gameplayActionMap = new InputActionMap("Gameplay_" + device.name);

        // UI
        uiMoveAction        = uiActionMap.AddAction("Move", InputActionType.Value);
        uiButtonSouthAction = uiActionMap.AddAction("ButtonSouth", InputActionType.Button);
        uiButtonEastAction  = uiActionMap.AddAction("ButtonEast", InputActionType.Button);
        uiButtonQuitAction  = uiActionMap.AddAction("Quit", InputActionType.Button);

        // Gameplay
        gameplayMoveAction   = gameplayActionMap.AddAction("Move", InputActionType.Value);
        gameplayButtonSouth  = gameplayActionMap.AddAction("ButtonSouth", InputActionType.Button);
        gameplayButtonEast   = gameplayActionMap.AddAction("ButtonEast", InputActionType.Button);
        gameplayButtonQuitAction = gameplayActionMap.AddAction("Quit", InputActionType.Button);

        // Bindings
        if (device is Joystick)
        {
            // Types are checked joystick first, then gamepad, then keyboard. A device of any other
            // type gets actions with no bindings, so none of its events can fire.
            uiMoveAction.AddCompositeBinding("2DVector")
                        .With("Up", "<Joystick>/stick/up")
                        .With("Down", "<Joystick>/stick/down")
                        .With("Left", "<Joystick>/stick/left")
                        .With("Right", "<Joystick>/stick/right");

            // On a joystick the south action comes from the trigger and quit from select.
            uiButtonSouthAction.AddBinding("<Joystick>/trigger");
            uiButtonEastAction.AddBinding("<Joystick>/buttonEast");
            uiButtonQuitAction.AddBinding("<Joystick>/select");

            // Gameplay bindings repeat the UI ones, so switching maps changes which events fire,
            // not which controls are read.
            gameplayMoveAction.AddCompositeBinding("2DVector")
                              .With("Up", "<Joystick>/stick/up")
                              .With("Down", "<Joystick>/stick/down")
                              .With("Left", "<Joystick>/stick/left")
                              .With("Right", "<Joystick>/stick/right");

            gameplayButtonSouth.AddBinding("<Joystick>/trigger");
            gameplayButtonEast.AddBinding("<Joystick>/buttonEast");
            gameplayButtonQuitAction.AddBinding("<Joystick>/select");
        }
        else if (device is Gamepad)
        {
            // Only the left stick drives movement on a gamepad.
            uiMoveAction.AddCompositeBinding("2DVector")
                        .With("Up", "<Gamepad>/leftStick/up")
                        .With("Down", "<Gamepad>/leftStick/down")
                        .With("Left", "<Gamepad>/leftStick/left")
                        .With("Right", "<Gamepad>/leftStick/right");

            uiButtonSouthAction.AddBinding("<Gamepad>/buttonSouth");
            uiButtonEastAction.AddBinding("<Gamepad>/buttonEast");
            uiButtonQuitAction.AddBinding("<Gamepad>/select");

            gameplayMoveAction.AddCompositeBinding("2DVector")
                              .With("Up", "<Gamepad>/leftStick/up")
                              .With("Down", "<Gamepad>/leftStick/down")
                              .With("Left", "<Gamepad>/leftStick/left")
                              .With("Right", "<Gamepad>/leftStick/right");

            gameplayButtonSouth.AddBinding("<Gamepad>/buttonSouth");
            gameplayButtonEast.AddBinding("<Gamepad>/buttonEast");
            gameplayButtonQuitAction.AddBinding("<Gamepad>/select");
        }
        else if (device is Keyboard)
        {
            // Each key feeds one part of the composite: holding W alone gives (0, 1), and holding
            // A alone gives (-1, 0).
            uiMoveAction.AddCompositeBinding("2DVector")
                        .With("Up", "<Keyboard>/w")
                        .With("Down", "<Keyboard>/s")
                        .With("Left", "<Keyboard>/a")
                        .With("Right", "<Keyboard>/d");

            uiButtonSouthAction.AddBinding("<Keyboard>/space");
            uiButtonEastAction.AddBinding("<Keyboard>/i");
            uiButtonQuitAction.AddBinding("<Keyboard>/escape");
            
            gameplayMoveAction.AddCompositeBinding("2DVector")
                              .With("Up", "<Keyboard>/w")
                              .With("Down", "<Keyboard>/s")
                              .With("Left", "<Keyboard>/a")
                              .With("Right", "<Keyboard>/d");

            gameplayButtonSouth.AddBinding("<Keyboard>/space");
            gameplayButtonEast.AddBinding("<Keyboard>/i");
            gameplayButtonQuitAction.AddBinding("<Keyboard>/escape");
        }

        // Subscribe to callbacks
        uiMoveAction.started += OnUIMoveStarted;
        // Cancel reuses the started handler, so UI listeners get a value when input leaves rest
        // and another on release, but no updates while the stick or keys change without returning
        // to rest.
        uiMoveAction.canceled += OnUIMoveStarted;
        uiButtonSouthAction.performed += OnUIButtonSouthPerformed;
        uiButtonEastAction.performed += OnUIButtonEastPerformed;
        uiButtonQuitAction.performed += OnUIButtonQuitPerformed;

        // Gameplay move also listens to performed, so every change in direction is forwarded, not
        // just the first one.
        gameplayMoveAction.started += OnGameplayMoveStarted;
        gameplayMoveAction.performed += OnGameplayMovePerformed;
        gameplayMoveAction.canceled += OnGameplayMoveCanceled;
        gameplayButtonSouth.performed += OnGameplayButtonSouthPerformed;
        gameplayButtonEast.performed += OnGameplayButtonEastPerformed;
        gameplayButtonQuitAction.performed += OnGameplayButtonQuitPerformed;

        // Restrict to this device
        uiActionMap.devices = new InputDevice[] { assignedDevice };
        // The maps match only the assigned device, so with two gamepads, pressing south on the
        // second fires only the second instance's events.
        gameplayActionMap.devices = new InputDevice[] { assignedDevice };
    }

    /// <summary>
    /// The other map is disabled before this one is enabled, so at most one map is active. Any
    /// ActionMapType other than UI or Gameplay leaves both maps as they are.
    /// </summary>
    public void SwitchActionMap(ActionMapType mapType)
    {
        if (mapType == ActionMapType.UI)
        {
            gameplayActionMap.Disable();
            uiActionMap.Enable();
            return;
        }

        if (mapType == ActionMapType.Gameplay)
        {
            uiActionMap.Disable();
            gameplayActionMap.Enable();
        }
    }

    private void OnUIMoveStarted(InputAction.CallbackContext context)
    {
        Debug.Log("AOW");
        var move = uiMoveAction.ReadValue<Vector2>();

        OnUIMove?.Invoke(move);
    }

    private void OnUIButtonSouthPerformed(InputAction.CallbackContext context)
    {
        OnUIButtonSouthPressed?.Invoke();
    }

    private void OnUIButtonEastPerformed(InputAction.CallbackContext context)
    {
        OnUIButtonEastPressed?.Invoke();
    }

    private void OnUIButtonQuitPerformed(InputAction.CallbackContext context)
    {
        OnUIButtonQuitPressed?.Invoke();
    }

    private void OnGameplayMoveStarted(InputAction.CallbackContext context)
    {
        var move = gameplayMoveAction.ReadValue<Vector2>();

        OnGameplayMove?.Invoke(move);
    }

    private void OnGameplayMovePerformed(InputAction.CallbackContext context)
    {
        var move = gameplayMoveAction.ReadValue<Vector2>();

        OnGameplayMove?.Invoke(move);
    }

    /// <summary>
    /// Sends zero rather than reading the action, so listeners always see movement stop on release.
    /// </summary>
    private void OnGameplayMoveCanceled(InputAction.CallbackContext context)
    {
        OnGameplayMove?.Invoke(Vector2.zero);
    }

    private void OnGameplayButtonSouthPerformed(InputAction.CallbackContext context)
    {
        OnGameplayButtonSouthPressed?.Invoke();
    }

    private void OnGameplayButtonEastPerformed(InputAction.CallbackContext context)
    {
        OnGameplayButtonEastPressed?.Invoke();
    }

    private void OnGameplayButtonQuitPerformed(InputAction.CallbackContext context)
    {
        OnGameplayButtonQuitPressed?.Invoke();
    }

    /// <summary>
    /// Teardown runs in the reverse order of the constructor: disable the maps, unsubscribe the
    /// handlers, then dispose the maps; the assigned device itself is left untouched.
    /// </summary>
    public void Dispose()
    {
        uiActionMap.Disable();
        gameplayActionMap.Disable();

        // Unsubscribe
        uiMoveAction.started -= OnUIMoveStarted;
        uiMoveAction.canceled -= OnUIMoveStarted;
        uiButtonSouthAction.performed -= OnUIButtonSouthPerformed;
        uiButtonEastAction.performed -= OnUIButtonEastPerformed;
        uiButtonQuitAction.performed -= OnUIButtonQuitPerformed;

        gameplayMoveAction.started -= OnGameplayMoveStarted;
        gameplayMoveAction.performed -= OnGameplayMovePerformed;
        gameplayMoveAction.canceled -= OnGameplayMoveCanceled;
        gameplayButtonSouth.performed -= OnGameplayButtonSouthPerformed;
        gameplayButtonEast.performed -= OnGameplayButtonEastPerformed;
        gameplayButtonQuitAction.performed -= OnGameplayButtonQuitPerformed;

        // Dispose action maps
        uiActionMap.Dispose();
        gameplayActionMap.Dispose();
    }
}
