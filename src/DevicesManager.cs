using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Keeps at most maxAllowedDevices keyboards in connectedDevices and holds any extra wanted devices
/// in queuedDevices until a slot frees up.
/// </summary>
public class DevicesManager
{
    public List<InputDevice> connectedDevices = new List<InputDevice>();
    public List<InputDevice> queuedDevices = new List<InputDevice>();
    public UnityEvent<InputDevice, InputDeviceChange> onDeviceChange = new UnityEvent<InputDevice, InputDeviceChange>(); // This Event for UI
    public bool hasInitialized;

    private const int maxAllowedDevices = 5;

    public void StartDevicesManager()
    {
        hasInitialized = false;

        // Setup existing devices
        foreach (var device in InputSystem.devices)
        {
            if (IsWantedDevice(device))
            {
                queuedDevices.Add(device);
            }
        }

        // The count is captured before the loop, so it covers only the devices found at startup.
        int queueLength = queuedDevices.Count;

        var _processedDevices = new List<InputDevice>();

        for (int i = 0; i < queueLength; i++)
        {
            var currentDevice = queuedDevices[i];

            // Once five are connected the rest stay queued, because going on would count them as
            // processed and take them out of the queue below.
            if (HasMaxAllowedDevices())
            {
                break;
            }

            Debug.Log("Device added: " + currentDevice);
            _processedDevices.Add(currentDevice);
            AddDevice(currentDevice, InputDeviceChange.Added);  // Here the device is added on the Manager's list
        }

        // This is set before the listener is attached, so it only means the initial pass has run.
        hasInitialized = true;

        // Clear after processed devices to following "isWantedDevice" devices can be queued, if no space left
        foreach (var processedDevice in _processedDevices)
        {
            // Removal happens after the loop, since taking items out of queuedDevices while
            // indexing it would shift the later entries.
            queuedDevices.Remove(processedDevice);
        }

        // Setup listener for newly connected and disconnected devices, if the devices are adequate it adds them in the existing device list
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    public void StopDevicesManager()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;

        ClearDevices();
    }

    public void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Devices other than keyboards are ignored here, so a gamepad never reaches the connected
        // list or the queue.
        if (!IsWantedDevice(device))
        {
            return;
        }

        switch (change)
        {
            case InputDeviceChange.Added:
                Debug.Log("Device added: " + device);
                AddDevice(device, change);
                break;

            case InputDeviceChange.Removed:
                RemoveDevice(device, change);
                Debug.Log("Device removed: " + device);
                break;

            case InputDeviceChange.Reconnected:
                AddDevice(device, change);
                Debug.Log("Device reconnected: " + device);
                break;

            case InputDeviceChange.Disconnected:
                RemoveDevice(device, change);
                Debug.Log("Device disconnected: " + device);
                break;
        }
    }

    public void AddDevice(InputDevice inputDevice, InputDeviceChange change)
    {
        // When all slots are full the device is queued rather than dropped, unless it is already
        // connected or queued.
        if (HasMaxAllowedDevices())
        {
            if (!connectedDevices.Contains(inputDevice) && !queuedDevices.Contains(inputDevice))
            {
                queuedDevices.Add(inputDevice);
            }

            return;
        }

        // A device already in the list raises no event, so UI listeners see each device at most
        // once.
        if (!connectedDevices.Contains(inputDevice))
        {
            connectedDevices.Add(inputDevice);

            onDeviceChange?.Invoke(inputDevice, change);
        }
        else
        {
            Debug.Log("You are trying to add an existing device!");
        }
    }

    public void RemoveDevice(InputDevice inputDevice, InputDeviceChange change)
    {
        if (connectedDevices.Contains(inputDevice))
        {
            connectedDevices.Remove(inputDevice);

            onDeviceChange?.Invoke(inputDevice, change);
            // Freeing a slot promotes queued devices in queue order.
            TryToAddDevicesFromQueue();
        }
        else if (queuedDevices.Contains(inputDevice))
        {
            // A queued device that goes away leaves the queue, so it is never promoted.
            queuedDevices.Remove(inputDevice);
        }
        else
        {
            Debug.Log("You are trying to remove a non existing device!");
        }
    }

    public void ClearDevices()
    {
        // The queue is emptied too, so a restart queues each device only once.
        queuedDevices.Clear();

        if (connectedDevices.Count > 0)
        {
            connectedDevices.Clear();
        }
        else
        {
            Debug.Log("There are no devices to clear!");
        }
    }

    /// <summary>
    /// Only the exact strings "Gamepad", "Joystick" and "Keyboard" match. The first connected
    /// device of that type is returned, or null if there is none.
    /// </summary>
    public InputDevice GetAnyDevice(string deviceType)
    {
        foreach (var device in connectedDevices)
        {
            if (deviceType == "Gamepad")
            {
                if (device is Gamepad)
                {
                    return device;
                }
            }

            if (deviceType == "Joystick")
            {
                if (device is Joystick)
                {
                    return device;
                }
            }

            if (deviceType == "Keyboard")
            {
                if (device is Keyboard)
                {
                    return device;
                }
            }
        }

        return null;
    }

    public void TryToAddDevicesFromQueue()
    {
        // This holds the number of free slots. For example, 3 connected leaves 5 - 3 = 2 queued
        // devices to promote.
        int index = maxAllowedDevices - connectedDevices.Count;

        if (index <= 0)
        {
            return;
        }

        if (queuedDevices.Count == 0)
        {
            return;
        }

        var _processedDevices = new List<InputDevice>();

        // The queue is not changed inside this loop, because AddDevice only appends to it when the
        // slots are already full, and index stops the loop before that happens.
        foreach (var currentDevice in queuedDevices)
        {
            if (index == 0)
            {
                break;
            }

            Debug.Log("Device added: " + currentDevice);
            _processedDevices.Add(currentDevice);
            AddDevice(currentDevice, InputDeviceChange.Added);  // Here the device is added on the Manager's list
            index--;
        }

        // Clear after processed devices to following "isWantedDevice" devices can be queued, if no space left
        foreach (var processedDevice in _processedDevices)
        {
            queuedDevices.Remove(processedDevice);
        }
    }

    public bool HasMaxAllowedDevices()
    {
        // Uses == rather than >=, which relies on connectedDevices never going above
        // maxAllowedDevices.
        return connectedDevices.Count == maxAllowedDevices;
    }

    public bool IsWantedDevice(InputDevice device)
    {
        if (device is Keyboard)
        {
            return true;
        }

        return false;
    }
}
