/*
 * Tracks connected input devices and lets players claim them in a hub UI. A DevicesManager reports
 * devices added, removed, reconnected or disconnected; each new device gets a prefab instance
 * holding an InputHandler and a HubDevice, parked on a free stack button. When a HubDevice reports
 * a confirmation, its first handler is stored in players under the tag it reports. Showing and
 * closing the hub fade the canvas and toggle the UI action maps, and closing fires onDevicesReady
 * with the players map. A current InputDevicesHandler plus a stack track which handler is active.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class DevicesHub : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first instance to wake; that instance survives scene loads and later copies
    /// destroy themselves.
    /// </summary>
    public static DevicesHub instance;

    [Header("Start properties")] public bool openHubOnStart = true;

    [Space(5)]
    [Header("Hub device prefab")]
    public GameObject hubDevicePrefab;

    [Space(5)]
    [Header("Hub canvas group")]
    public CanvasGroup canvasGroup;

    [Space(5)]
    [Header("Devices stack holder")]
    public List<UIButton> stackUIButtons = new List<UIButton>();

    [Space(5)]
    [Header("Players holder")]
    public List<UIButton> hubSlotUIButtons = new List<UIButton>();

    [Space(5)]
    [Header("Handlers stack")]
    public InputDevicesHandler currentInputDevicesHandler;

    public List<InputDevicesHandler> inputDevicesHandlerStack = new List<InputDevicesHandler>();

    [HideInInspector] public DevicesManager devicesManager;
    /// <summary>
    /// Maps a component tag to the input handler that claimed it; filled and emptied by
    /// OnConfirmPlayer and pruned when a device goes away.
    /// </summary>
    [HideInInspector] public Dictionary<string, InputHandler> players = new Dictionary<string, InputHandler>();

    // Events
    [HideInInspector]
    public UnityEvent<Dictionary<string, InputHandler>> onDevicesReady = new UnityEvent<Dictionary<string, InputHandler>>();

    [HideInInspector] public UnityEvent<bool> onHubStateChanged = new UnityEvent<bool>();
    [HideInInspector] public UnityEvent<InputDevicesHandler> onDevicesHandlerAdded = new UnityEvent<InputDevicesHandler>();
    [HideInInspector] public UnityEvent<InputDevicesHandler> onDevicesHandlerRemoved = new UnityEvent<InputDevicesHandler>();

    /// <summary>
    /// Parallel lists kept in step by CreateHubDevice and RemoveHubDevice; each hub device is given
    /// a one-element handler list.
    /// </summary>
    private List<HubDevice> hubDevices = new List<HubDevice>();
    private List<InputHandler> inputHandlers = new List<InputHandler>();
    /// <summary>
    /// True while a fade runs; show and close calls made meanwhile are dropped, not queued.
    /// </summary>
    private bool isTransitioning;
    private bool isActive;

    private void OnDestroy()
    {
        if (devicesManager != null)
        {
            devicesManager.onDeviceChange.RemoveListener(OnDeviceChange);
            devicesManager.StopDevicesManager();
        }
    }

    private void Awake()
    {
        InitializeSingletonReference();
    }

    private void Update()
    {
        // Debug keys: A logs the current handler and P closes the hub.
        if (Input.GetKeyDown(KeyCode.A))
        {
            Debug.Log(currentInputDevicesHandler);
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            CloseDevicesHub();
        }
    }

    private void InitializeSingletonReference()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);

            // Order matters: InitializeDevicesHub looks up hub devices, which are only created
            // from the manager's change events.
            InitializeDevicesManager();
            InitializeDevicesHub();
        }
        else if (this != instance)
        {
            Debug.Log("Destroying extra GM");
            Destroy(gameObject);
        }
    }

    #region Devices manager methods
    private void InitializeDevicesManager()
    {
        devicesManager = new DevicesManager();
        devicesManager.onDeviceChange.AddListener(OnDeviceChange);
        devicesManager.StartDevicesManager();
    }

    private void InitializeDevicesHub()
    {
        isActive = openHubOnStart;
        // With the hub skipped, one device is seated in the first slot and confirmed
        // automatically, chosen by type in the order gamepad, joystick, keyboard; with none of
        // these present startup throws.
        if (!openHubOnStart)
        {
            InputDevice gamepadDevice = devicesManager.GetAnyDevice("Gamepad");
            InputDevice joystickDevice = devicesManager.GetAnyDevice("Joystick");
            InputDevice keyboardDevice = devicesManager.GetAnyDevice("Keyboard");

            if (gamepadDevice != null)
            {
                GetHubDevice(gamepadDevice).Move(hubSlotUIButtons[0].gameObject);
                GetHubDevice(gamepadDevice).OnConfirm();
            }
            else if (joystickDevice != null)
            {
                GetHubDevice(joystickDevice).Move(hubSlotUIButtons[0].gameObject);
                GetHubDevice(joystickDevice).OnConfirm();
            }
            else if (keyboardDevice != null)
            {
                GetHubDevice(keyboardDevice).Move(hubSlotUIButtons[0].gameObject);
                GetHubDevice(keyboardDevice).OnConfirm();
            }
            else
            {
                throw new Exception("No devices connected!");
            }

            // All handlers are disabled and players is announced at once, as closing the hub would
            // otherwise do.
            foreach (HubDevice hubDevice in hubDevices)
            {
                foreach (InputHandler inputHandler in hubDevice.inputHandlers)
                {
                    inputHandler.Disable();
                }
            }
            
            onDevicesReady?.Invoke(players);

            return;
        }

        foreach (HubDevice hubDevice in hubDevices)
        {
            foreach (InputHandler inputHandler in hubDevice.inputHandlers)
            {
                inputHandler.Enable();
            }
        }
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        switch (change)
        {
            case InputDeviceChange.Added:
                CreateHubDevice(device);
                break;
            case InputDeviceChange.Removed:
                RemoveHubDevice(device);
                break;
            case InputDeviceChange.Reconnected:
                CreateHubDevice(device);

                break;
            case InputDeviceChange.Disconnected:
                RemoveHubDevice(device);

                break;
        }

        // Once the manager reports itself initialized, openHubOnStart is forced true, so every
        // later device change reopens the hub even if it began closed.
        if (devicesManager.hasInitialized)
        {
            openHubOnStart = true;
        }

        if (openHubOnStart)
        {
            ShowDevicesHub();
        }
    }

    private void OnConfirmPlayer(string componentTag, HubDevice hubDevice, bool state)
    {
        if (state)
        {
            // Dictionary.Add throws if the tag is already claimed; the entry stores the device's
            // first handler.
            players.Add(componentTag, hubDevice.inputHandlers[0]);
        }
        else
        {
            players.Remove(componentTag);
        }
    }

    public void SetCurrentInputDevicesHandler(InputDevicesHandler inputDevicesHandler)
    {
        currentInputDevicesHandler = inputDevicesHandler;
        onDevicesHandlerAdded?.Invoke(currentInputDevicesHandler);
    }

    public void UnsetCurrentInputDevicesHandler(InputDevicesHandler inputDevicesHandler)
    {
        // Pops the last stacked handler into current and reports it through
        // onDevicesHandlerRemoved; with an empty stack current stays null.
        currentInputDevicesHandler = null;

        if (inputDevicesHandlerStack.Count == 0)
        {
            return;
        }

        InputDevicesHandler lastInputDevicesHandler = inputDevicesHandlerStack.Last();
        currentInputDevicesHandler = lastInputDevicesHandler;
        inputDevicesHandlerStack.Remove(currentInputDevicesHandler);
        onDevicesHandlerRemoved?.Invoke(currentInputDevicesHandler);
    }

    #region DEVICES METHODS

    public void CreateHubDevice(InputDevice device)
    {
        // Repeated Added or Reconnected events for one device therefore create only one hub
        // device.
        if (DeviceExists(device))
        {
            return;
        }

        // Takes the first stack button not selected; the new instance is parented under it and its
        // handler starts on the UI action map.
        UIButton uiButton = stackUIButtons.Where(c => !c.isSelected).FirstOrDefault();
        GameObject hubDeviceInstance = Instantiate(hubDevicePrefab, uiButton.transform.position, Quaternion.identity,
            uiButton.transform);
        InputHandler inputHandler = hubDeviceInstance.GetComponent<InputHandler>();
        HubDevice hubDevice = hubDeviceInstance.GetComponent<HubDevice>();
        hubDevice.onConfirmPlayer.AddListener(OnConfirmPlayer);
        inputHandler.Initialize(device, ActionMapType.UI);
        hubDevice.Initialize(uiButton, new List<InputHandler>() { inputHandler });
        uiButton.Register();
        inputHandlers.Add(inputHandler);
        hubDevices.Add(hubDevice);

        // After initialization this flag is always true (see OnDeviceChange), so late devices join
        // enabled.
        if (openHubOnStart)
        {
            inputHandler.Enable();
        }
    }

    public void RemoveHubDevice(InputDevice device)
    {
        if (!DeviceExists(device))
        {
            return;
        }

        InputHandler inputHandler = GetInputHandler(device);
        HubDevice hubDevice = GetHubDevice(device);

        if (inputHandler == null || hubDevice == null)
        {
            return;
        }

        hubDevice.onConfirmPlayer.RemoveListener(OnConfirmPlayer);

        // Frees the slot this device had claimed so its tag can be claimed again.
        if (hubDevice.componentTag != null && players.ContainsKey(hubDevice.componentTag.componentTag))
        {
            players.Remove(hubDevice.componentTag.componentTag);
        }

        hubDevices.Remove(hubDevice);
        inputHandlers.Remove(inputHandler);
        // Handler and hub device live on the same prefab instance, so this one Destroy removes
        // both.
        Destroy(inputHandler.gameObject);
    }

    public bool DeviceExists(InputDevice device)
    {
        foreach (InputHandler inputHandler in inputHandlers)
        {
            if (inputHandler.inputDevice == device)
            {
                return true;
            }
        }

        return false;
    }

    public InputHandler GetInputHandler(InputDevice device)
    {
        foreach (InputHandler inputHandler in inputHandlers)
        {
            if (inputHandler.inputDevice == device)
            {
                return inputHandler;
            }
        }

        return null;
    }

    public HubDevice GetHubDevice(InputDevice device)
    {
        foreach (HubDevice hubDevice in hubDevices)
        {
            // Matches on the first handler only, which is the one CreateHubDevice assigns.
            if (hubDevice.inputHandlers[0].inputDevice == device)
            {
                return hubDevice;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the UI action map is toggled, for every known handler, claimed or not.
    /// </summary>
    public void EnableInputHandlers()
    {
        foreach (InputHandler inputHandler in inputHandlers)
        {
            inputHandler.InputActions.uiActionMap.Enable();
        }
    }

    public void DisableInputHandlers()
    {
        foreach (InputHandler inputHandler in inputHandlers)
        {
            inputHandler.InputActions.uiActionMap.Disable();
        }
    }

    public void ReturnRemainingPlayersToStack()
    {
        List<InputHandler> availableInputHandlers = new List<InputHandler>();
        // Handlers are collected first and moved afterwards; a handler counts as free when no
        // players entry points to it.
        for (int i = 0; i < inputHandlers.Count; i++)
        {
            if (!players.ContainsValue(inputHandlers[i]))
            {
                availableInputHandlers.Add(inputHandlers[i]);
            }
        }

        for (int i = 0; i < availableInputHandlers.Count; i++)
        {
            // Needs a free stack button for each unclaimed handler.
            UIButton uiButton = stackUIButtons.Where(c => !c.isSelected).FirstOrDefault();
            GetHubDevice(availableInputHandlers[i].inputDevice).Move(uiButton.gameObject);
        }

        availableInputHandlers.Clear();
    }
    #endregion

    #endregion

    #region Hub active methods
    public void ShowDevicesHub()
    {
        if (isTransitioning)
        {
            return;
        }

        // Set before the tween starts and cleared only in its completion callback.
        isTransitioning = true;

        canvasGroup.DOFade(1, 0.3f).OnComplete(() =>
        {
            isTransitioning = false;

            // Input is enabled only once the fade-in has finished.
            EnableInputHandlers();

            onHubStateChanged?.Invoke(true);
        });
    }

    public void CloseDevicesHub()
    {
        if (isTransitioning)
        {
            return;
        }

        isTransitioning = true;

        // Unclaimed devices go back to the stack and UI input is cut before the 0.3 second
        // fade-out, so no UI input is read during it; listeners get players and the closed state
        // only after the fade ends.
        ReturnRemainingPlayersToStack();
        DisableInputHandlers();

        canvasGroup.DOFade(0, 0.3f).OnComplete(() =>
        {
            isTransitioning = false;

            onDevicesReady?.Invoke(players);
            onHubStateChanged?.Invoke(false);
        });
    }
    #endregion
}
