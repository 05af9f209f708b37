/*
 * Drives one player's slot in a device-selection hub: it toggles between showing the handler's
 * device type and "Ready", reports each toggle through onConfirmPlayer, and ignores movement while
 * ready.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class HubDevice : UINavigator<HubDevice>
{
    public TMP_Text deviceName;

    public UnityEvent<string, HubDevice, bool> onConfirmPlayer = new UnityEvent<string, HubDevice, bool>();

    [HideInInspector] public ComponentTag componentTag;

    private bool isReady;

    public override void Initialize(UIButton uiButton, List<InputHandler> inputHandlers)
    {
        base.Initialize(uiButton, inputHandlers);

        SetHubDeviceType();
    }

    /// <summary>
    /// Each confirm flips isReady and reports the selected button's tag string, this hub and the
    /// new state; if the selected button has no ComponentTag, it throws after base.OnConfirm but
    /// before the ready state changes.
    /// </summary>
    public override void OnConfirm()
    {
        base.OnConfirm();

        componentTag = selectedButton.GetComponent<ComponentTag>();

        if (componentTag == null)
        {
            throw new Exception("Selected button does not contain ComponentTag!");
        }

        if (!isReady)
        {
            SetHubReady();
            isReady = true;
            onConfirmPlayer?.Invoke(componentTag.componentTag, this, isReady);
        }
        else
        {
            SetHubDeviceType();
            isReady = false;
            onConfirmPlayer?.Invoke(componentTag.componentTag, this, isReady);
        }
    }

    /// <summary>
    /// While ready, navigation is ignored, so the selection stays where it was confirmed.
    /// </summary>
    public override void OnMove(Vector2 input)
    {
        if (isReady)
        {
            return;
        }

        base.OnMove(input);
    }

    public void SetHubDeviceType()
    {
        // Reads only the first input handler, so at least one must be present when this runs.
        deviceName.text = inputHandlers[0].deviceType;
    }

    public void SetHubReady()
    {
        deviceName.text = "Ready";
    }
}
