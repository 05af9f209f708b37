/*
 * Runs the skills scene through UISkills. It fills the slots from the saved skills, wires each
 * skill button to a level-up attempt, and every frame mirrors the highlighted skill's text and
 * refreshes XP, lock states and the health face. The modal opens and closes through an
 * OnSkillModalOpenedStruct event, and the east button closes it by sending that event with opened
 * set to false.
 */
using MyBox;
using EntityCreator;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using DG.Tweening;

public class SkillsController : SceneDataOperator<SkillsStruct>
{
    [UnityEngine.SerializeField]
    private UISkills uiSkills;
    [UnityEngine.SerializeField]
    private InputDevicesHandler inputDevicesHandler;
    public TMP_Text skillTitle;
    public TMP_Text skillDescription;
    public bool fadeOnDied;

    public const string SCENE_NAME = "Skills";

    #region Lifecycle

    /// <summary>
    /// The input handler stays inactive until a modal opens, so button input is only live while the
    /// skills modal is shown.
    /// </summary>
    void Awake()
    {
        inputDevicesHandler.onPlayersChanged.AddListener(OnPlayersChanged);
        SceneOperator.lockScene = false;
        inputDevicesHandler.gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        EventDispatcher.RegisterObserver<OnSkillModalOpenedStruct>(OnSkillModalOpened);
        EventDispatcher.RegisterObserver<OnTutorialTriggered>(OnTutorialTriggered);
    }

    public void OnDisable()
    {
        EventDispatcher.UnregisterObserver<OnSkillModalOpenedStruct>(OnSkillModalOpened);
        EventDispatcher.UnregisterObserver<OnTutorialTriggered>(OnTutorialTriggered);
    }

    void OnDestroy()
    {
        inputDevicesHandler.onPlayersChanged.RemoveListener(OnPlayersChanged);
    }

    void Update()
    {
        skillTitle.text = uiSkills.UIBaseNavigator.currentSkill.skillName.text;
        skillDescription.text = uiSkills.UIBaseNavigator.currentSkill.skillDescription;

        // fadeOnDied makes the death fade and the modal close run a single time; while the entity
        // is alive, XP, slot states and the face are refreshed every frame.
        if (Entity.instance.died)
        {
            if (!fadeOnDied)
            {
                uiSkills.UpdateEmotionStage();
                uiSkills.parentCanvasGroup.DOFade(0, 0.5f);
                fadeOnDied = true;

                if (uiSkills.isSkillModalOpened)
                {
                    uiSkills.CloseSkillsModal(() => inputDevicesHandler.gameObject.SetActive(false));
                }
            }
        }
        else
        {
            uiSkills.UpdateXP();
            uiSkills.UpdateSkillStates();
            uiSkills.UpdateEmotionStage();
        }
    }

    #endregion

    #region Abstract methods

    public override void Initialize(SkillsStruct data)
    {
        uiSkills.Initialize(inputDevicesHandler.inputHandlers);
        SetSkillsLevelUpActions();
        UpdateSkillPanel();
    }

    #endregion

    #region Listeners
    void OnPlayersChanged()
    {
        // Unregistering first keeps the handlers from being attached twice when the player list
        // changes.
        UnregisterActions();
        RegisterActions();
        uiSkills.UIBaseNavigator.ResetInputs(inputDevicesHandler.inputHandlers);
    }
    #endregion

    #region Register actions

    public void RegisterActions()
    {
        inputDevicesHandler.inputHandlers[0].RegisterUIButtonEastAction(OnButtonEastPressed);
        inputDevicesHandler.inputHandlers[0].RegisterUIButtonSouthAction(OnButtonSouthPressed);
    }

    public void UnregisterActions()
    {
        inputDevicesHandler.inputHandlers[0].UnregisterUIButtonEastAction(OnButtonEastPressed);
        inputDevicesHandler.inputHandlers[0].UnregisterUIButtonSouthAction(OnButtonSouthPressed);
    }

    #endregion

    #region Observers

    void OnSkillModalOpened(OnSkillModalOpenedStruct data)
    {
        if (data.opened)
        {
            // Time is slowed to a tenth while the modal is open, and fixedDeltaTime is scaled with
            // it, 0.02 × 0.1 = 0.002 game seconds, so physics still steps about fifty times per
            // real second.
            Time.timeScale = 0.1f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            inputDevicesHandler.gameObject.SetActive(true);
            // Button actions are registered only in the completion callback, so the east and south
            // buttons do nothing while the panel is still sliding in.
            uiSkills.OpenSkillsModal(() =>
            {
                RegisterActions();
            });

        }
        else
        {
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            UnregisterActions();
            uiSkills.CloseSkillsModal(() => inputDevicesHandler.gameObject.SetActive(false));
        }
    }

    void OnTutorialTriggered(OnTutorialTriggered data)
    {
        uiSkills.OpenTutorialModal(() =>
        {

        }, data);
    }
    #endregion

    #region Callbacks
    public void OnButtonEastPressed()
    {
        // Closing goes through the event rather than a direct call, so OnSkillModalOpened restores
        // time and unregisters the buttons.
        EventDispatcher.Dispatch<OnSkillModalOpenedStruct>(new OnSkillModalOpenedStruct() { opened = false });
    }

    public void OnButtonSouthPressed()
    {

    }
    #endregion

    #region Listeners

    public void UpdateSkillPanel()
    {
        var skills = SaveController.saveController.gameSaveData.skills;

        // Slot i shows skill i, so skillSlots needs at least as many entries as the saved skill
        // list.
        for (var i = 0; i < skills.Count; i++)
        {
            var currentSkill = skills[i];
            uiSkills.skillSlots[i].InitializeSkillSlot(currentSkill);
        }
    }


    public void SetSkillsLevelUpActions()
    {
        var skills = SaveController.saveController.gameSaveData.skills;

        for (var i = 0; i < skills.Count; i++)
        {
            var currentSkill = skills[i];
            // Copying i gives each listener its own index; a C# for-loop variable is shared across
            // iterations and would read its final value.
            var currentIndex = i;

            uiSkills.skillButtons[currentIndex].onClick.AddListener(() =>
            {
                // The cost is read from the current level before TryLevelUpSkill runs, so the
                // floating number shows the price of the level being bought.
                float requiredXP = currentSkill.levels[(int)currentSkill.currentLevel].xpToUnlock;
                var result = SaveController.saveController.TryLevelUpSkill(currentSkill.name);

                // A returned skill named "unable" marks a failed attempt, and the slot is left as
                // it was.
                if (result.name != "unable")
                {
                    uiSkills.skillSlots[currentIndex].InitializeSkillSlot(result);
                    NumberManager.Instance.
                        InstantiateNumber("- " + requiredXP.ToString() + "XP", Entity.instance.transform.position, Color.yellow, Entity.instance.transform);
                    // Integer Random.Range excludes its upper bound, so one of LevelUp_1 to
                    // LevelUp_4 is picked.
                    EventDispatcher.Dispatch<PlayAudioStruct>(new PlayAudioStruct()
                    {
                        soundName = "LevelUp_" + Random.Range(1, 5).ToString()
                    });
                }
            });
        }

    }
    #endregion

}
