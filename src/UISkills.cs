/*
 * Drives the skills HUD: the XP counter, slot lock states, the health face and three sliding
 * panels, which are the skills modal, its tooltip and a tutorial hint. Modal and hint tweens use
 * SetUpdate(true), so they play at real speed even while the controller slows time to a tenth.
 * isSkillModalOpened becomes true only when the open tween ends and false as soon as closing
 * starts, and isTransitioning covers both tweens. Tutorial hints close themselves after their
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using EntityCreator;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class UISkills : MonoBehaviour
{
    public float openDuration = 0.4f;
    public float closeDuration = 0.4f;
    public float tutorialOpenDuration = 0.4f;
    public float tutorialCloseDuration = 0.4f;
    [Header("Open speed")]
    public GameObject openNavigation;
    public GameObject closedNavigation;
    public CanvasGroup parentCanvasGroup;
    public CanvasGroup progressionCanvasGroup;
    public TMP_Text title;
    public TMP_Text description;

    [Space(5)]
    [Header("Tutorial speed")]
    public RectTransform tutorialModalParent;

    [Space(5)]
    [Header("Navigator")]
    public UIBaseNavigator UIBaseNavigator;

    [Space(5)]
    [Header("Skill slots")]
    public List<SkillSlot> skillSlots = new List<SkillSlot>();
    public List<UIButton> skillButtons = new List<UIButton>();

    [Space(5)]
    [Header("Skills modal")]
    public RectTransform tooltipModalParent;
    public RectTransform skillsModalParent;

    [Space(5)]
    [Header("XP")]
    public TMP_Text xp;

    [Space(5)]
    [Header("Level up")]
    public CanvasGroup levelUp;

    [Space(5)]
    [Header("Life")]
    public CanvasGroup bg;
    public List<Sprite> stages = new List<Sprite>();
    public Image spriteRenderer;
    public Image radial;

    /// <summary>
    /// currentXP is the shown value, tweened toward targetXP, which is the saved XP.
    /// </summary>
    float currentXP;
    float targetXP;
    int lastAvailableSkillsToUnlock;
    public bool isSkillModalOpened;
    public bool isTransitioning;
    Coroutine closingTutorial;

    #region Initialize

    public void Initialize(List<InputHandler> inputs)
    {
        UIBaseNavigator.Initialize(skillButtons[0], inputs);
        // -208 is the closed y position that CloseSkillsModal also uses, so the panel starts
        // hidden.
        skillsModalParent.anchoredPosition = new Vector2(skillsModalParent.anchoredPosition.x, -208);
        StartCoroutine(FadeInModal());
        UIBaseNavigator.GetComponent<Image>().enabled = false;
    }

    IEnumerator FadeInModal()
    {
        // At checkpoint 0 the HUD waits for the player's start delay before fading in; otherwise
        // it fades in at once.
        if (SaveController.saveController.gameSaveData.currentCheckPoint == 0)
        {
            yield return new WaitForSeconds(Entity.instance.startPlayerDelay);
            parentCanvasGroup.DOFade(1, 0.5f);
        }
        else
        {
            parentCanvasGroup.DOFade(1, 0.5f);
        }
    }

    #endregion

    #region Listeners
    /// <summary>
    /// Swaps the navigation hints, shows the navigator's highlight image, and calls onFinish only
    /// after the skills panel reaches y 0.
    /// </summary>
    public void OpenSkillsModal(UnityAction onFinish)
    {
        bg.DOFade(1, openDuration).SetUpdate(true);
        isTransitioning = true;
        openNavigation.SetActive(false);
        closedNavigation.SetActive(true);
        tooltipModalParent.DOAnchorPos(new Vector2(tooltipModalParent.anchoredPosition.x, -25), tutorialOpenDuration, false).SetUpdate(true);
        UIBaseNavigator.GetComponent<Image>().enabled = true;
        skillsModalParent.DOAnchorPos(new Vector2(skillsModalParent.anchoredPosition.x, 0), openDuration, false).SetUpdate(true).OnComplete(() =>
        {
            isSkillModalOpened = true;
            onFinish?.Invoke();
            isTransitioning = false;
        });
    }

    public void CloseSkillsModal(UnityAction onFinish)
    {
        isSkillModalOpened = false;
        bg.DOFade(0, openDuration).SetUpdate(true);
        // Unlike the other close tweens, the level-up fade has no SetUpdate(true) and runs on
        // scaled time.
        levelUp.DOFade(0, 0.3f);
        isTransitioning = true;
        openNavigation.SetActive(true);
        closedNavigation.SetActive(false);
        UIBaseNavigator.GetComponent<Image>().enabled = false;
        tooltipModalParent.DOAnchorPos(new Vector2(tooltipModalParent.anchoredPosition.x, -361), tutorialOpenDuration, false).SetUpdate(true);
        skillsModalParent.DOAnchorPos(new Vector2(skillsModalParent.anchoredPosition.x, -208), closeDuration, false).SetUpdate(true).OnComplete(() =>
        {
            onFinish?.Invoke();
            isTransitioning = false;
        });
    }

    public void OpenTutorialModal(UnityAction onFinish, OnTutorialTriggered data)
    {
        title.text = data.title;
        description.text = data.description;
        // The progression group is hidden while the hint is up, and CloseTutorialModal fades it
        // back in.
        progressionCanvasGroup.DOFade(0, 0.3f).SetUpdate(true);
        tutorialModalParent.DOAnchorPos(new Vector2(tutorialModalParent.anchoredPosition.x, 20), tutorialOpenDuration, false).SetUpdate(true).OnComplete(() =>
        {
            onFinish?.Invoke();
            // Auto-closing starts after the open tween finishes, so the hint stays fully visible
            // for data.duration seconds. A newer hint stops the older one's timer.
            if (closingTutorial != null)
            {
                StopCoroutine(closingTutorial);
            }

            closingTutorial = StartCoroutine(CloseTutorialModal(() => { }, data.duration));
        });
    }

    public IEnumerator CloseTutorialModal(UnityAction onFinish, float duration)
    {
        // WaitForSeconds uses scaled time, so at a time scale of 0.1 a 3 second hint stays up for
        // 30 real seconds.
        yield return new WaitForSeconds(duration);
        progressionCanvasGroup.DOFade(1, 0.3f).SetUpdate(true);
        // 246 is the hidden y position the hint slides back to; it opens at 20.
        tutorialModalParent.DOAnchorPos(new Vector2(tutorialModalParent.anchoredPosition.x, 246), tutorialCloseDuration, false).SetUpdate(true).OnComplete(() =>
        {
            onFinish?.Invoke();
        });
    }
    #endregion

    #region Public methods

    public void UpdateXP()
    {
        targetXP = SaveController.saveController.gameSaveData.xp;

        // Each call starts a new 0.3 second linear tween from the shown value to the saved XP; the
        // label floors it, so 12.7 shows as 12.
        DOTween.To(() => currentXP, x => currentXP = x, targetXP, 0.3f).OnUpdate(() =>
        {
            xp.text = "<color=white>XP:</color> " + Mathf.FloorToInt(currentXP).ToString();
        }).SetEase(Ease.Linear);
    }

    public void UpdateSkillStates()
    {
        var skills = SaveController.saveController.gameSaveData.skills;
        var xp = SaveController.saveController.gameSaveData.xp;
        int availableSkillsToUnlock = 0;

        for (var i = 0; i < skills.Count; i++)
        {
            var currentSkill = skills[i];

            // A maxed skill is drawn as locked, the same as a skill the player cannot
            // afford.
            if (currentSkill.currentLevel == SkillLevel.Seven)
            {
                skillSlots[i].SetSkillLocked();
            }
            else
            {
                // The next level's cost is indexed by the current level's number; with xpToUnlock
                // 100 the slot unlocks at exactly 100 XP because the test is <=.
                if (currentSkill.levels[(int)currentSkill.currentLevel].xpToUnlock <= xp)
                {
                    availableSkillsToUnlock++;
                    skillSlots[i].SetSkillUnlocked();
                }
                else
                {
                    skillSlots[i].SetSkillLocked();
                }
            }
        }
    }

    public void UpdateEmotionStage()
    {
        if (Entity.instance == null)
        {
            return;
        }

        // Exactly five sprites are expected, four for health bands and one for death; with any
        // other count nothing is updated.
        if (stages.Count != 5 || spriteRenderer == null)
        {
            return;
        }

        // The health ratio fills the radial and picks the band: 0.6 is at least 0.5 but under
        // 0.75, so stages[1] is shown, and exactly 0.25 still shows stages[2].
        var amount = Entity.instance.hp / Entity.instance.maxHP;
        radial.fillAmount = amount;

        // Death overrides the ratio and shows stages[4]; each band's sprite is also copied onto
        // the entity's own renderer.
        if (Entity.instance.died)
        {
            spriteRenderer.sprite = stages[4];
            Entity.instance.spriteRenderer.sprite = stages[4];
        }
        else if (amount >= 0.75f)
        {
            spriteRenderer.sprite = stages[0];
            Entity.instance.spriteRenderer.sprite = stages[0];
        }
        else if (amount >= 0.50f)
        {
            spriteRenderer.sprite = stages[1];
            Entity.instance.spriteRenderer.sprite = stages[1];
        }
        else if (amount >= 0.25f)
        {
            spriteRenderer.sprite = stages[2];
            Entity.instance.spriteRenderer.sprite = stages[2];
        }
        else
        {
            spriteRenderer.sprite = stages[3];
            Entity.instance.spriteRenderer.sprite = stages[3];
        }
    }

    #endregion
}
