/*
 * Moves a selection cursor between UIButtons in response to UI input from a set of InputHandlers.
 * Initialize records the starting button and handlers and subscribes OnMove and OnConfirm to each
 * handler's UI move and south-button events; UnregisterActions and OnDestroy remove them. OnMove
 * turns a stick direction into one of eight direction names and asks the selected button for its
 * neighbour. Move tweens the cursor there and parents it under the new button once the tween
 * finishes. Update keeps the cursor image on the locked or unlocked sprite of the selected skill
 * slot.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UINavigator<T> : MonoBehaviour
{
    public UISkills uISkills;

    public List<SkillSlot> skillsslot;
    
    [Space(5)]
    [HideInInspector]
    public List<InputHandler> inputHandlers = new List<InputHandler>();

    public Image image;

    public Sprite unlocked;
    public Sprite locked;

    [Header("Navigation speed")]
    public float navigationSpeed;

        public SkillSlot currentSkill;
    private bool isNavigating = false;
    
    private Vector2 moveInput;

    protected UIButton selectedButton;

    public virtual void OnDestroy()
    {
        UnregisterActions();

        selectedButton.Unregister();
    }

    private void Update()
    {
        // Every slot whose name equals the selected button's SkillSlot name sets the sprite, so
        // with duplicate names the last one in the list decides.
        foreach (var s in skillsslot)
        {
            if (s.name == selectedButton.GetComponent<SkillSlot>().name)
            {
                if (s.isLocked)
                {
                    SetLocked();
                }
                else
                {
                    SetUnlocked();
                }
            }
        }
    }

    public virtual void Initialize(UIButton uiButton, List<InputHandler> inputHandlers)
    {
        this.inputHandlers = inputHandlers;

        selectedButton = uiButton;
        
        RegisterActions();

        // Without a reference the cursor is neither moved nor reparented, and currentSkill is left
        // unchanged.
        if (uiButton.reference != null)
        {
            transform.position = uiButton.reference.position;
            transform.SetParent(uiButton.transform);
            
            transform.SetSiblingIndex(0);

            currentSkill = uiButton.GetComponent<SkillSlot>();
        }
    }

    /// <summary>
    /// Unregisters from the old list before taking the new one, so no handler left out of the new
    /// list keeps calling this navigator.
    /// </summary>
    public void ResetInputs(List<InputHandler> inputHandlers)
    {
        UnregisterActions();

        this.inputHandlers = inputHandlers;

        RegisterActions();
    }

    public void RegisterActions()
    {
        foreach (var inputHandler in inputHandlers)
        {
            inputHandler.RegisterUIMoveAction(OnMove);
            inputHandler.RegisterUIButtonSouthAction(OnConfirm);
        }
    }

    public void UnregisterActions()
    {
        foreach (var inputHandler in inputHandlers)
        {
            inputHandler.UnregisterUIMoveAction(OnMove);
            inputHandler.UnregisterUIButtonSouthAction(OnConfirm);
        }
    }

    public virtual void OnMove(Vector2 input)
    {
        if (uISkills != null && uISkills.isTransitioning) return;

        moveInput = input;

        // Vertical input takes priority and only signs matter: (0.3, -0.7) selects DownRight, (-1,
        // 0) selects Left, and (0, 0) moves nothing.
        if (moveInput.y > 0)
        {
            if (moveInput.x > 0)
            { 
                Move(selectedButton.GetNextNavigationObject("UpRight"));
            }

            else if (moveInput.x < 0)
            {
                Move(selectedButton.GetNextNavigationObject("UpLeft"));
            }

            else
            {
                Move(selectedButton.GetNextNavigationObject("Up"));
            }

            return;
        }

        if (moveInput.y < 0)
        {
            if (moveInput.x > 0)
            {
                Move(selectedButton.GetNextNavigationObject("DownRight"));
            }

            else if (moveInput.x < 0)
            {
                Move(selectedButton.GetNextNavigationObject("DownLeft"));
            }

            else
            {
                Move(selectedButton.GetNextNavigationObject("Down"));
            }

            return;
        }

        if (moveInput.x < 0)
        {
            Move(selectedButton.GetNextNavigationObject("Left"));
        }

        else if (moveInput.x > 0)
        {
            Move(selectedButton.GetNextNavigationObject("Right"));
        }
    }

    public virtual void OnConfirm()
    {

    }

    public void Move(GameObject navigateObject)
    {
        // Input arriving while a tween is running is dropped, not queued, and a target whose
        // isSelected is set is skipped.
        if(isNavigating) return;
        
        if(navigateObject == null) return;
        
        var hubInputDeviceSlot = navigateObject.GetComponent<UIButton>();

        if(hubInputDeviceSlot == null || hubInputDeviceSlot.isSelected) return;
        
        // During the tween the cursor sits under the target's parent; the completion callback then
        // makes it the target's first child.
        transform.SetParent(hubInputDeviceSlot.transform.parent.transform);
            
        isNavigating = true;
        
        // The old button is unregistered and the new one registered and selected right away,
        // before the tween ends, so selectedButton already points at the target while the cursor
        // is still moving.
        selectedButton.Unregister();
        
        if (hubInputDeviceSlot.reference == null)
        {
            // navigationSpeed is the tween duration in seconds, so a larger value moves slower.
            transform
                .DOMove(hubInputDeviceSlot.transform.position, navigationSpeed)
                .OnComplete(() =>
                {
                    isNavigating = false;
                    transform.SetParent(hubInputDeviceSlot.transform);
                    transform.SetSiblingIndex(0);

                    currentSkill = hubInputDeviceSlot.GetComponent<SkillSlot>();
                });
        }

        else
        {
            transform
                .DOMove(hubInputDeviceSlot.reference.position, navigationSpeed)
                .OnComplete(() =>
                {
                    isNavigating = false;
                    transform.SetParent(hubInputDeviceSlot.transform);
                    transform.SetSiblingIndex(0);

                    currentSkill = hubInputDeviceSlot.GetComponent<SkillSlot>();
                });
        }

        hubInputDeviceSlot.Register();
            
        selectedButton = hubInputDeviceSlot;
    }

    public void SetUnlocked()
    {
        image.sprite = unlocked;
    }

    public void SetLocked()
    {
        image.sprite = locked;
    }
}
