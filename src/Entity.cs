/*
 * Drives the player-controlled physics body. It reads movement and button input, applies forward
 * force, jumps and a downward slam, drains hp over time, and runs a death animation that ends in
 * the GameOver scene. Start places the body at the saved checkpoint; for checkpoint 0 it runs an
 * intro with input locked. Each fixed step rereads skill levels from save data into speed,
 * acceleration and attack values. Then, unless input is locked or the entity has died, it updates
 * grounding, rising/falling state, movement and hp, in that order. Input handlers only set flags
 * such as hasJumped and impactDoubleJump, which FixedUpdate and coroutines consume.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public class Entity : MonoBehaviour
{
    public GameObject arrow;
    public float downwardImpactForce;
    public ParticleSystem particleSystemCircle;
    public float moraleMultipler;
    public float disciplineDamageMultiplier;
    public float disciplineXPMultiplier;
    public GameObject impactCollider;
    public LayerMask structuresLayer;
    public float impactMass;
    public SkillsData skillProgressionData;
    public float impactxpMultiplier = 1.3f;

    public List<Structure> structures = new List<Structure>();

    [Header("Death")]
    public float shakeDuration = .5f; // Duração do shake
    public float shakeStrength = 1f; // Força do shake
    public int vibrato = 10; // Frequência do shake
    public float randomness = 90; // Aleatoriedade do shake
    public float deathPopDuration = 1f;
    public float deathShrinkDuration = 1f;
    public float decreaseSpeed = 1f;
    public List<Sprite> stages = new List<Sprite>();
    public float groundCheckDistance = 0.1f;

    [Header("CheckPoint list")]
    public List<CheckPoint> checkPoints = new List<CheckPoint>();

    public UnityEvent onPlayerStart = new UnityEvent();

    [HideInInspector]
    public UnityEvent<float> onDamage = new UnityEvent<float>();
    [HideInInspector]
    public UnityEvent<float> onHeal = new UnityEvent<float>();

    [Header("Rising and Falling")]
    public UnityEvent onRising = new UnityEvent();
    public UnityEvent onFalling = new UnityEvent();
    public UnityEvent onDied = new UnityEvent();
    /// <summary>
    /// Set in Awake, so the most recently woken Entity owns it. UpdateEmotionStage reads hp and
    /// maxHP through it.
    /// </summary>
    public static Entity instance;


    [Header("Input settings")]
    public InputHandler inputHandler;
    public InputDevicesHandler inputDevicesHandler;

    [Header("Physics")]
    public Rigidbody2D body;

    [Header("Strength")]
    public float strengthPercentage = 0f;

    public float deathJumpForce;
    public Vector3 deathScale;
    public Vector3 deathPopScale;
    [Header("Hp")]
    public Image radial;
    public float hp;
    public float maxHP;
    public CanvasGroup lifeCanvas;
    public SpriteRenderer spriteRenderer;

    [Header("Min and max speed")]

    public float minSpeed;
    public float maxSpeed;
    public float acceleration;
    public Vector2 moveDirection;

    [Header("Jump")]
    public float jumpForce;
    public Vector2 jumpDirection;

    [Header("Follower")]
    public Pin follower;

    [Header("Cutscene")]
    public float startForce;
    public float startTorque;
    public Vector2 forceDirection;
    public float startPlayerDelay;

    [HideInInspector]
    public float deffenseFactor = 0;

    public bool died = false;

    public bool isGrounded = false;
    private bool isRising = false;
    public bool isFalling = false;
    bool isGoingRight = true;
    /// <summary>
    /// True from the intro start until the pop tween completes. While true, FixedUpdate skips
    /// everything after the skill refresh and the East button is ignored.
    /// </summary>
    bool inputIsLocked = false;
    ContactFilter2D groundContactFilter;
    ContactFilter2D structureContactFilter;
    Collider2D mainCollider;
    Coroutine jumpCameraCoroutine;
    Vector2 jumpCachedValue = Vector2.zero;
    Vector3 originalScale = Vector3.zero;
    /// <summary>
    /// Keeps the inspector minSpeed, because CheckGrounded replaces minSpeed with 10 whenever the
    /// body is airborne.
    /// </summary>
    float cachedMinSpeed = 0;

    public bool onImpactWay;
    Coroutine afterJumpCoroutine;
    public bool hasTriggeredDoubleJump;
    public bool impactDoubleJump;

    /// <summary>
    /// Becomes true 1.5 s after Start, via JumpStartDelay; until then the South button does
    /// nothing.
    /// </summary>
    public bool canJump = false;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        onHeal?.AddListener(Heal);
        onDamage?.AddListener(Damage);

        mainCollider = GetComponent<Collider2D>();

        groundContactFilter = new ContactFilter2D();
        groundContactFilter.SetLayerMask(LayerMask.GetMask("Colliders"));

        structureContactFilter = new ContactFilter2D();
        structureContactFilter.SetLayerMask(LayerMask.GetMask("Structure"));

        inputDevicesHandler.onPlayersChanged.AddListener(OnPlayersChanged);

        // First() throws if no checkpoint has the saved id, so checkPoints must contain every id
        // the save can hold. The position is set before the cameras are adjusted to it.
        transform.position = checkPoints.Where(c => c.checkPointId == EntityCreator.SaveController.saveController.gameSaveData.currentCheckPoint).First().transform.position;

        CameraManager.Instance.AdjustCameras();

        // Checkpoint 0 plays the locked intro. Any other checkpoint shows the life canvas at once
        // and leaves input unlocked.
        if (EntityCreator.SaveController.saveController.gameSaveData.currentCheckPoint == 0)
        {
            StartCoroutine(StartPlayerCoroutine());
        }
        else
        {
            originalScale = transform.localScale;
            lifeCanvas.alpha = 1f;
        }

        StartCoroutine(WaitForSkills());
        cachedMinSpeed = minSpeed;

        StartCoroutine(JumpStartDelay());

    }

    IEnumerator WaitForSkills()
    {
        // Polls once per frame until the Skills scene reports loaded, so the dispatched checkpoint
        // list reaches listeners in that scene.
        while(!SceneManager.GetSceneByName("Skills").isLoaded)
        {
            yield return null;
        }

        EntityCreator.EventDispatcher.Dispatch(new CheckPointStruct { checkpoints = checkPoints.ToList() });
    }

    void OnDestroy()
    {
        onHeal?.RemoveListener(Heal);
        onDamage?.RemoveListener(Damage);
    }

    /// <summary>
    /// The result stays within 0..maxHP. For example, with hp 95 and maxHP 100, a heal of 10 gives
    /// 100.
    /// </summary>
    public void Heal(float life)
    {
        hp += life;
        hp = Mathf.Clamp(hp, 0f, maxHP);
    }

    /// <summary>
    /// Clamped at 0. For example, 30 damage on 20 hp gives 0. Death itself is only triggered later,
    /// in UpdateEmotionStage.
    /// </summary>
    public void Damage(float life)
    {
        hp -= life;
        hp = Mathf.Clamp(hp, 0f, maxHP);
    }
    void FixedUpdate()
    {
        // Runs before the lock and death checks, so skill-derived values such as maxSpeed are
        // rewritten every step, including after death.
        UpdateSkillProgressionData();

        if (inputIsLocked)
        {
            return;
        }

        if (died)
        {
            return;
        }
        // Grounding is updated first, because the rising/falling state and the speed clamp both
        // read isGrounded.
        CheckGrounded();
        UpdateRisingFallingState();
        HandleMovement();
        UpdateEmotionStage();
    }

    void CheckGrounded()
    {
        RaycastHit2D[] results = new RaycastHit2D[2]; // Array para armazenar os resultados

        // Realiza o raycast para baixo com o ContactFilter
        int hitCount = Physics2D.Raycast(
            transform.position,        // Origem do raycast
            Vector2.down,              // Direção do raycast (para baixo)
            groundContactFilter,       // Filtro para contato
            results,                   // Array para armazenar os resultados
            groundCheckDistance        // Distância do raycast
        );

        isGrounded = hitCount > 0;

        Debug.DrawRay(transform.position, Vector2.down * groundCheckDistance, Color.blue);

        // On the ground the inspector minimum applies. In the air the forward speed floor becomes
        // 10.
        if (isGrounded)
        {
            minSpeed = cachedMinSpeed;
            return;
        }


        minSpeed = 10;
    }

    /// <summary>
    /// Started by a grounded South press. It waits until the fall begins, then enables the arrow
    /// and impact collider, waits for landing, plays the impact feedback and clears the slam flags
    /// so another slam is possible.
    /// </summary>
    IEnumerator CheckImpact()
    {
        while (!isFalling)
        {
            yield return null;
        }

        arrow.SetActive(true);
        onImpactWay = true;

        impactCollider.gameObject.SetActive(true);

        while (!isGrounded)
        {
            yield return null;
        }

        // Integer Random.Range excludes the upper bound, so the suffix is 1, 2 or 3.
        EntityCreator.EventDispatcher.Dispatch(new PlayAudioStruct { soundName = "Ballimpact_" + UnityEngine.Random.Range(1, 4).ToString() });


        CameraManager.Instance.ShakeAllCameras(ShakeLevel.two);

        impactCollider.gameObject.SetActive(false);
        particleSystemCircle.Stop();
        impactDoubleJump = false;
        hasTriggeredDoubleJump = false;
        onImpactWay = false;
        arrow.SetActive(false);
    }

    void UpdateRisingFallingState()
    {
        // Landing clears both flags. The guards below make onRising and onFalling fire once per
        // transition, not every step.
        if (isGrounded)
        {
            isFalling = false;
            isRising = false;
            return;
        }

        float yVelocity = body.velocity.y;

        if (yVelocity > 0 && !isRising)
        {
            isRising = true;
            isFalling = false;
            onRising?.Invoke();
        }
        else if (yVelocity < 0 && !isFalling)
        {
            isFalling = true;
            isRising = false;
            onFalling?.Invoke();

            // Restarting the coroutine means only the latest fall schedules the camera switch.
            if(afterJumpCoroutine != null)
            {
                StopCoroutine(afterJumpCoroutine);
            }

            afterJumpCoroutine = StartCoroutine(AfterJumpCheck());
        }
        else if (yVelocity == 0)
        {
            isRising = false;
            isFalling = false;
        }
    }

    /// <summary>
    /// Switches back to the base camera 0.2 s after the fall begins, unless a South press during
    /// the impact descent stops this first.
    /// </summary>
    IEnumerator AfterJumpCheck()
    {
        yield return new WaitForSeconds(.2f);

        CameraManager.Instance.SetBaseMovementCameraEnabled();


    }
    void HandleMovement()
    {
        if (moveDirection.x != 0)
        {
            float direction = moveDirection.x;

            // When going left, the input sign is inverted: -1 becomes 1 and 1 becomes -1.
            if (!isGoingRight && direction < 0)
            {
                direction = Mathf.Abs(direction);
            }
            else if (!isGoingRight && direction > 0)
            {
                direction = -direction;
            }

            // Scaled by the horizontal part of the current velocity direction. For example,
            // velocity (3,4) gives x 0.6; with acceleration 10 and input 1 the force is 6, and
            // with input -1 it is -6. A still body gets no force.
            Vector2 forceDirection = new Vector2(body.velocity.normalized.x * acceleration * direction, 0);
            body.AddForce(forceDirection);
        }

        // Set only by a grounded South press. Zeroing vertical velocity first makes every jump
        // impulse start from the same vertical state.
        if (hasJumped)
        {
            CameraManager.Instance.SetJumpMovementCameraEnabled();

            // Reseta a força vertical ao fazer o pulo para evitar cancelamento ou soma
            Vector2 resetVelocity = body.velocity;
            resetVelocity.y = 0;
            body.velocity = resetVelocity;

            // Aplica o novo pulo
            body.AddForce(jumpForce * jumpDirection, ForceMode2D.Impulse);
            hasJumped = false;
        }

        else if (impactDoubleJump && hasTriggeredDoubleJump == false)
        {
            arrow.SetActive(false);
            hasTriggeredDoubleJump = true;
            impactDoubleJump = false;
            Vector2 resetVelocity = body.velocity;
            resetVelocity.y = 0;
            body.velocity = resetVelocity;

            // Aplica o novo pulo
            body.AddForce(downwardImpactForce * Vector2.down, ForceMode2D.Impulse);
            hasJumped = false;
        }



        Vector2 velocity = body.velocity;

        // Going right, x stays within [minSpeed, maxSpeed] on the ground and within [minSpeed,
        // 100×maxSpeed] in the air.
        if (isGoingRight)
        {
            velocity.x = Mathf.Clamp(velocity.x, minSpeed, isGrounded ? maxSpeed : maxSpeed * 100);
        }
        else
        {
            velocity.x = Mathf.Clamp(velocity.x, isGrounded ? -maxSpeed : -maxSpeed * 100, -minSpeed);
        }

        body.velocity = velocity;

        // Only x is effectively reduced, because y is restored. For example, with maxSpeed 10 and
        // velocity (10,10), the magnitude is 14.1, normalizing gives (7.07,7.07), and restoring y
        // gives (7.07,10).
        if (velocity.magnitude > maxSpeed)
        {
            velocity = velocity.normalized * maxSpeed;
            velocity.y = body.velocity.y;
            body.velocity = velocity;
        }
    }


    /// <summary>
    /// Every lookup uses First(), so the save data must contain a skill with each of these names or
    /// this throws. Attack and Discipline each feed two values.
    /// </summary>
    public void UpdateSkillProgressionData()
    {
        EntityCreator.SaveData data = EntityCreator.SaveController.saveController.gameSaveData;
        maxSpeed = skillProgressionData.GetSkillPropertie("Speed", data.skills.Where(c => c.name == "Speed").First().currentLevel);
        acceleration = skillProgressionData.GetSkillPropertie("Agility", data.skills.Where(c => c.name == "Agility").First().currentLevel);
        strengthPercentage = skillProgressionData.GetSkillPropertie("Strength", data.skills.Where(c => c.name == "Strength").First().currentLevel);
        deffenseFactor = skillProgressionData.GetSkillPropertie("Defense", data.skills.Where(c => c.name == "Defense").First().currentLevel);
        impactMass = skillProgressionData.GetSkillPropertie("Attack", data.skills.Where(c => c.name == "Attack").First().currentLevel);
        downwardImpactForce = skillProgressionData.GetSecondSkillPropertie("Attack", data.skills.Where(c => c.name == "Attack").First().currentLevel);
        disciplineDamageMultiplier = skillProgressionData.GetSkillPropertie("Discipline", data.skills.Where(c => c.name == "Discipline").First().currentLevel);
        disciplineXPMultiplier = skillProgressionData.GetSecondSkillPropertie("Discipline", data.skills.Where(c => c.name == "Discipline").First().currentLevel);
        moraleMultipler = skillProgressionData.GetSkillPropertie("Morale", data.skills.Where(c => c.name == "Morale").First().currentLevel); ;
    }
    /// <summary>
    /// The strength percentage is clamped to 0..100, then both velocities are scaled. For example,
    /// 30 gives a factor of 0.7, and 100 stops the body.
    /// </summary>
    public void AdjustVelocity()
    {
        strengthPercentage = Mathf.Clamp(strengthPercentage, 0f, 100f);
        float diminutionFactor = 1f - (strengthPercentage / 100f);

        body.velocity = body.velocity * diminutionFactor;
        body.angularVelocity = body.angularVelocity * diminutionFactor;
    }

    void UpdateEmotionStage()
    {
        // Without exactly four stage sprites or a sprite renderer, hp does not drain and this path
        // never triggers death.
        if (stages.Count != 4 || spriteRenderer == null || died) return; // Garante que existam 4 estágios e o objeto esteja vinculado

        // Called from FixedUpdate, where Time.deltaTime is the fixed step. With 0.02 s steps and
        // decreaseSpeed 1, hp drops by 1 per second.
        hp -= Time.deltaTime * decreaseSpeed;



        // maxHP must be positive for a meaningful fill amount.
        float progress = instance.hp / instance.maxHP;
        radial.fillAmount = progress;


        // Setting died makes FixedUpdate return early from the next step on, so this block runs
        // once.
        if (hp <= 0f)
        {
            particleSystemCircle.Stop();
            died = true;
            // Resets the time scale to 1 and the fixed step to 0.02 s, so the death tweens and
            // coroutines run at normal speed.
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            onDied?.Invoke();    // Informa que morreu

            maxSpeed = 60f;
            minSpeed = 20f;

            body.velocity = Vector3.zero; // Zera a velocidade 
            lifeCanvas.alpha = 0f;


            body.AddForce(Vector2.up * deathJumpForce, ForceMode2D.Impulse);


            spriteRenderer.transform.DOShakePosition(shakeDuration, shakeStrength, vibrato, randomness, false, true);
            CameraManager.Instance.SetBaseMovementCameraEnabled();
            CameraManager.Instance.ShakeAllCameras(ShakeLevel.four);

            body.mass = 25f;
            // Ordering: the pop tween finishes, then the deceleration starts alongside the shrink,
            // and the game over follows the shrink.
            transform.DOScale(deathPopScale, deathPopDuration).OnComplete(() =>
            {
                StartCoroutine(WaitForIsGrounded());
                transform.DOScale(deathScale, deathShrinkDuration).OnComplete(() =>
                {
                    StartCoroutine(CallGameOver());
                });

            });
        }
    }

    /// <summary>
    /// Does not test grounding. It lerps x velocity to 0 over 3 s (an initial 12 is 6 at 1.5 s),
    /// then stops the body and makes it kinematic so it stays put.
    /// </summary>
    IEnumerator WaitForIsGrounded()
    {
        float decelerationDuration = 3f;
        float elapsedTime = 0f;
        float initialXVelocity = body.velocity.x;
        float targetXVelocity = 0f; // O valor alvo para X ao final do processo

        // Enquanto o tempo decorrido for menor que a duração total da desaceleração
        while (elapsedTime < decelerationDuration)
        {
            elapsedTime += Time.deltaTime;

            // Interpolando a velocidade X entre a velocidade inicial e o valor alvo (0)
            float newXVelocity = Mathf.Lerp(initialXVelocity, targetXVelocity, elapsedTime / decelerationDuration);

            // Aplicando a nova velocidade apenas ao eixo X
            body.velocity = new Vector2(newXVelocity, body.velocity.y);

            yield return null;
        }

        body.velocity = new Vector2(targetXVelocity, body.velocity.y);
        body.velocity = Vector2.zero;
        body.angularVelocity = 0f;
        body.isKinematic = true;

    }

    /// <summary>
    /// Waits one second, stops gameplay audio, opens GameOver additively and hides Skills.
    /// </summary>
    IEnumerator CallGameOver()
    {
        yield return new WaitForSeconds(1f);

        EntityCreator.EventDispatcher.Dispatch(new StopAudioStruct { soundName = "Gameplay" });
        EntityCreator.SceneDataOperator<GameOverStruct>.OpenScene(default, "GameOver", LoadSceneMode.Additive);
        EntityCreator.SceneOperator.HideScene("Skills");
    }


    IEnumerator StartPlayerCoroutine()
    {
        // A static, collider-less, zero-scale body with input locked stays invisible and inert
        // during the delay.
        body.bodyType = RigidbodyType2D.Static;
        mainCollider.enabled = false;
        transform.localScale = Vector2.zero;
        inputIsLocked = true;

        yield return new WaitForSeconds(startPlayerDelay);

        lifeCanvas.alpha = 1f;

        Vector3 throwDirection = Vector3.right;  // Direção do arremesso (altere conforme necessário)
        float popDuration = 0.5f;                    // Duração da animação de pop
        float throwForce = 5f;                       // Força do arremesso

        // Passing its own transform as the cauldron keeps the position unchanged.
        StartPlayer(gameObject, gameObject.transform, throwDirection, popDuration, throwForce);
    }

    public void StartPlayer(GameObject player, Transform cauldronTransform, Vector3 throwDirection, float popDuration, float throwForce)
    {
        body.bodyType = RigidbodyType2D.Dynamic;
        mainCollider.enabled = true;
        player.transform.position = cauldronTransform.position; // Local da animação
        player.transform.localScale = Vector3.zero; // Inicia com escala zero (invisível)
        onPlayerStart?.Invoke();

        // The launch uses the inspector forceDirection, startForce and startTorque.
        body.AddForce(forceDirection * startForce, ForceMode2D.Impulse);
        body.AddTorque(startTorque, ForceMode2D.Impulse);

        // Animação de crescimento inicial
        player.transform.DOScale(Vector3.one, popDuration) // Cresce até o tamanho normal
            .SetEase(Ease.OutBounce) // Exibição com efeito de quique
            .OnComplete(() =>
            {
                // Input unlocks only when the grow tween completes.
                inputIsLocked = false;
                originalScale = transform.localScale;

            }); // Finaliza a animação
    }

    private void OnPlayersChanged()
    {
        // Unregistering first avoids double subscription when the player set changes.
        UnregisterActions();
        RegisterActions();
    }

    public void RegisterActions()
    {
        if (inputHandler == null)
        {
            inputHandler = GetComponent<InputHandler>();
        }

        inputHandler.RegisterGameplayMoveAction(OnMove);
        inputHandler.RegisterGameplayButtonEastAction(OnButtonEastPressed);
        inputHandler.RegisterGameplayConfirmAction(OnButtonSouthPressed);
    }

    public void UnregisterActions()
    {
        inputHandler.UnregisterGameplayMoveAction(OnMove);
        inputHandler.UnregisterGameplayButtonEastAction(OnButtonEastPressed);
        inputHandler.UnregisterGameplayButtonSouthAction(OnButtonSouthPressed);
    }

    public void OnMove(Vector2 input)
    {
        // Normalized, so diagonal input such as (0.5,0.5) becomes (0.707,0.707). Zero input stays
        // zero.
        moveDirection = input.normalized;
    }

    IEnumerator JumpStartDelay()
    {
        yield return new WaitForSeconds(1.5f);
        canJump = true;
    }

    public void OnButtonSouthPressed()
    {
        if (canJump == false) return;

        if (died) return;

        // onImpactWay is only true after CheckImpact has seen the fall, so a slam can only be
        // requested during the descent of a jump.
        if (onImpactWay && !isGrounded && impactDoubleJump == false)
        {
            if (afterJumpCoroutine != null)
            {
                StopCoroutine(afterJumpCoroutine);
            }

            CameraManager.Instance.SetBaseMovementCameraEnabled();

            impactDoubleJump = true;
        }

        // Verifica se o botão sul foi pressionado
        if (isGrounded)
        {
            hasJumped = true;
            particleSystemCircle.Play();
            // Only one CheckImpact runs at a time; a new grounded press restarts it.
            if(impactC != null)
            {
                StopCoroutine(impactC);
            }
            impactC = StartCoroutine(CheckImpact());
        }

    }

    public Coroutine impactC;

    private bool hasJumped = false;

    public void OnButtonEastPressed()
    {
        if (died) return;
        if (inputIsLocked) return;

        // Opens the skill modal through an event, not directly.
        EntityCreator.EventDispatcher.Dispatch(new OnSkillModalOpenedStruct() { opened = true });
    }
}
