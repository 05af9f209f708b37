/*
 * Connects a scene's InputHandlers to the shared DevicesHub. Handlers are keyed P1, P2 and so on
 * in list order, and whenever the hub publishes its players, each matching handler is initialized
 * with that player's device and this component's action map type. While enabled, it listens to the
 * hub and registers itself as the current handler. It switches its handlers off or on when the
 * hub's state changes or when another handler is added or removed. On disable and destroy it
 * unregisters and removes its listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class InputDevicesHandler : MonoBehaviour
{
    [HeaderAttribute("Action map control")]
    public ActionMapType actionMapType;

    [Space(5)]
    [HeaderAttribute("Handlers")]
    public List<InputHandler> inputHandlers = new List<InputHandler>();

    [HideInInspector] public UnityEvent onPlayersChanged = new UnityEvent();

    private Dictionary<string, InputHandler> players = new Dictionary<string, InputHandler>();

    private DevicesHub devicesHub;
    private bool activatedOnStart;

    private void Start()
    {
        // Keys start at 1, so the first handler in the list becomes P1 and the third becomes P3.
        int index = 1;

        foreach (var inputHandler in inputHandlers)
        {
            players.Add("P" + index, inputHandler);

            index++;
        }

        // DevicesHub.instance must exist by now. The hub's current players are applied before
        // subscribing, so the handlers get set up even if no later event arrives.
        devicesHub = DevicesHub.instance;

        OnDevicesReady(devicesHub.players);

        devicesHub.onDevicesReady.AddListener(OnDevicesReady);
        devicesHub.onHubStateChanged.AddListener(OnHubStateChanged);
        devicesHub.onDevicesHandlerAdded.AddListener(OnDevicesHandlerAdded);
        devicesHub.onDevicesHandlerRemoved.AddListener(OnDevicesHandlerRemoved);
        devicesHub.SetCurrentInputDevicesHandler(this);

        // Set last because OnEnable runs before Start on first activation, when devicesHub is
        // still unset; OnEnable therefore skips that first time and only repeats this setup on
        // later re-enables.
        activatedOnStart = true;
    }

    private void OnEnable()
    {
        if (!activatedOnStart)
        {
            return;
        }

        OnDevicesReady(devicesHub.players);

        devicesHub.onDevicesReady.AddListener(OnDevicesReady);
        devicesHub.onHubStateChanged.AddListener(OnHubStateChanged);
        devicesHub.onDevicesHandlerAdded.AddListener(OnDevicesHandlerAdded);
        devicesHub.onDevicesHandlerRemoved.AddListener(OnDevicesHandlerRemoved);
        devicesHub.SetCurrentInputDevicesHandler(this);
    }

    private void OnDestroy()
    {
        // Before Start there is no devicesHub and nothing to undo.
        if (!activatedOnStart)
        {
            return;
        }

        devicesHub.UnsetCurrentInputDevicesHandler(this);

        // Unsubscribe from devicesHub
        devicesHub.onDevicesReady.RemoveListener(OnDevicesReady);
        devicesHub.onHubStateChanged.RemoveListener(OnHubStateChanged);
        devicesHub.onDevicesHandlerAdded.RemoveListener(OnDevicesHandlerAdded);
        devicesHub.onDevicesHandlerRemoved.RemoveListener(OnDevicesHandlerRemoved);
    }

    private void OnDisable()
    {
        if (!activatedOnStart)
        {
            return;
        }

        devicesHub.UnsetCurrentInputDevicesHandler(this);

        // Unsubscribe from devicesHub
        devicesHub.onDevicesReady.RemoveListener(OnDevicesReady);
        devicesHub.onHubStateChanged.RemoveListener(OnHubStateChanged);
        devicesHub.onDevicesHandlerAdded.RemoveListener(OnDevicesHandlerAdded);
        devicesHub.onDevicesHandlerRemoved.RemoveListener(OnDevicesHandlerRemoved);
    }

    private void OnDevicesHandlerAdded(InputDevicesHandler inputDevicesHandler)
    {
        if (inputDevicesHandler == this)
        {
            return;
        }

        // When another handler is added, this one turns its inputs off and puts itself on the
        // hub's stack; the Contains check keeps repeated additions from adding it twice.
        if (devicesHub.inputDevicesHandlerStack.Contains(this))
        {
            return;
        }

        SetInputsState(false);
        devicesHub.inputDevicesHandlerStack.Add(this);
    }

    private void OnDevicesHandlerRemoved(InputDevicesHandler inputDevicesHandler)
    {
        // Only the handler the hub names is switched back on.
        if (inputDevicesHandler != this)
        {
            return;
        }

        SetInputsState(true);
    }

    private void OnDevicesReady(Dictionary<string, InputHandler> players)
    {
        // Hub entries are matched to local handlers by key. If the hub holds P1 to P3 and there
        // are two local handlers, P3 is ignored, and any local key missing from the hub keeps its
        // earlier setup.
        foreach (KeyValuePair<string, InputHandler> initialPlayer in players)
        {
            foreach (KeyValuePair<string, InputHandler> currentPlayer in this.players)
            {
                if (initialPlayer.Key == currentPlayer.Key)
                {
                    currentPlayer.Value.Initialize(initialPlayer.Value.inputDevice, actionMapType);
                }
            }
        }

        onPlayersChanged?.Invoke();
    }

    private void OnHubStateChanged(bool state)
    {
        // Only the current handler reacts, and it does so inversely: a true hub state disables the
        // handlers and false enables them.
        if (devicesHub.currentInputDevicesHandler != this)
        {
            return;
        }

        SetInputsState(state ? false : true);
    }

    private void SetInputsState(bool state)
    {
        foreach (InputHandler currentInput in inputHandlers)
        {
            if (state)
            {
                currentInput.Enable();
            }
            else
            {
                currentInput.Disable();
            }
        }
    }
}
