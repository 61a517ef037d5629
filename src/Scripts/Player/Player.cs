/*
 * Drives a single third-person character each frame. Update reads move, jump and sprint input,
 * then tries five stages in a fixed order: a running root-motion sequence, climbing, swimming,
 * ground and fall detection, and jumping. Any stage can end the frame early; otherwise the
 * character walks or runs relative to the camera. One stamina value drains while sprinting,
 * climbing and swimming and recovers otherwise. Running out of stamina can start a sprint
 * cooldown, end a climb or drown the player. The Rigidbody is destroyed for each root-motion
 * sequence and rebuilt when the public FinishSpecialAnimation sets its flag. Long falls and
 * drowning call Death, which ragdolls the body and reloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour
{
    /// <summary>
    /// The first Player to run Awake claims this; any later instance deactivates its own
    /// GameObject.
    /// </summary>
    static Player instance;
    public static Player Instance => instance;
    static InputType currentInputType;
    public static InputType CurrentInputType { get => currentInputType;
        // Switching is done only on a real change, and the action map whose name matches the enum
        // value becomes active. The setter goes through Instance, so assigning it before any
        // Player has run Awake throws a NullReferenceException.
        set {
            if (currentInputType != value)
            {
                currentInputType = value;
                Instance.input.SwitchCurrentActionMap(currentInputType.ToString());
            }
        }
    }
    [SerializeField] Animator animator;
    /// <summary>
    /// Its mainRB is reassigned whenever RootAnimationCoroutine rebuilds the Rigidbody.
    /// </summary>
    [SerializeField] RagdollController radollController;
    [SerializeField] AnimationCurvesTool animationCurves;
    /// <summary>
    /// Used for the grounding sphere cast, the slope test behind slide and the raycast that ends
    /// swimming.
    /// </summary>
    [SerializeField] LayerMask walkableLayers;

    [Header("Walk")]
    [SerializeField] float speedWalk = 1;
    [SerializeField] float speedRun = 2;
    [SerializeField] float rotationSpeed = 1;
    [SerializeField] float jumpForce = 100;
    /// <summary>
    /// Maximum slope in degrees that counts as walkable; steeper contacts leave slide set, which
    /// blocks walking and sprinting.
    /// </summary>
    [SerializeField] float walkableAngle = 45;

    [Header("Climbing")]
    [SerializeField] Transform climbUpCastPoint;
    [SerializeField] Transform climbDownCastPoint;
    [SerializeField] LayerMask climbingLayers;
    [SerializeField] LayerMask climbingObstacleLayers;
    [SerializeField] float climbingSpeed = 1;

    /// <summary>
    /// Below this height StepSound plays water steps and a falling or jumping body plays a splash.
    /// </summary>
    [SerializeField] float waterLevelY;
    /// <summary>
    /// Dropping below this height switches to swimming, with vertical position frozen.
    /// </summary>
    [SerializeField] float swimLevelY;

    [Header("Water")]
    [SerializeField] bool checkWater = true;
    /// <summary>
    /// Swimming drains stamina by deltaTime divided by this value. Full stamina therefore drowns
    /// the player after about this many seconds, for example 30.
    /// </summary>
    [SerializeField] float maxTimeInWaterSec = 30;
    [SerializeField] float swimmingSpeed = 1;

    [Space]
    [SerializeField] PlayerInput input;
    [SerializeField] Rigidbody rb;

    InputAction moveAction;
    InputAction jumpAction;
    InputAction sprintAction;

    bool death;
    bool jumpPressed;

    public bool Grounded = true;
    public float GroundedOffset = -0.14f;
    public float GroundedRadius = 0.28f;
    float stamina = 1;

    /// <summary>
    /// Set to 0.25 s on landing; JumpCheck refuses a new jump until it runs out.
    /// </summary>
    float waitGroundedAnimationTimer;
    float waitGroundedAnimationStartTimer;

    bool climbing;
    public bool slide;
    Collider lastClimbCollider;

    /// <summary>
    /// While above zero, sprinting and grabbing walls are blocked.
    /// </summary>
    float sprintCooldown;

    /// <summary>
    /// Vertical velocity from the previous GroundCheck; a sign change from positive to negative
    /// marks the top of a jump.
    /// </summary>
    float lastY;
    /// <summary>
    /// Grace time after walking off an edge; the fall animation starts only after 0.5 s without
    /// ground.
    /// </summary>
    float freeFallTimer;
    /// <summary>
    /// 0 means no jump, 1 means a jump has started, and 2 means the body has left the ground during
    /// a jump.
    /// </summary>
    int jumpState;
    /// <summary>
    /// Height the fall is measured from; landing more than 3.5 units below it calls Death.
    /// </summary>
    float fallStartY;
    float speed = 1;

    /// <summary>
    /// Horizontal drift applied each frame while jumpState is above zero; it is zero for a jump
    /// made without move input.
    /// </summary>
    public Vector3 jumpVector;

    bool climb_up = true;
    public bool swimming;

    bool finishSpecialAnimation;

    /// <summary>
    /// Non-null while a root-motion sequence runs; Update skips all movement in that case.
    /// </summary>
    Coroutine rootAnimationCor;

    [Header("Camera")]
    public CinemachineInputAxisController cameraInput;
    /// <summary>
    /// x and y are the endpoints that SetupCameraSettings interpolates between.
    /// </summary>
    public Vector2 cameraInputMultiplierMinMax;
    /// <summary>
    /// Filled from collision contacts that face mostly upward; nothing else in this class reads it.
    /// </summary>
    public List<Collider> groundColliders = new List<Collider>();

    public bool IsLife => !death;
    public float Stamina => stamina;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    void Start()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        jumpAction = InputSystem.actions.FindAction("Jump");
        sprintAction = InputSystem.actions.FindAction("Sprint");
        // Sets the map directly, so the static currentInputType field is left unchanged.
        input.SwitchCurrentActionMap("Player");
        speed = speedWalk;
        // Spawns at the last checkpoint if one is recorded.
        if(CheckPoint.lastCheckPoint != null)
        {
            transform.position = CheckPoint.lastCheckPoint.position;
        }
    }
    private void Update()
    {
        // Movement runs only while the "Player" action map is active and the player is alive.
        if (input.currentActionMap.name != "Player") return;
        if (death) return;
        var moveValue = moveAction.ReadValue<Vector2>();

        if (sprintCooldown > 0)
        {
            // The cooldown ends at once when stamina climbs above 0.3, and otherwise counts down.
            // Standing still recovers 1 stamina per second, so an empty bar clears the cooldown
            // after about 0.3 s of rest.
            sprintCooldown = stamina > 0.3f ? 0 : sprintCooldown - Time.deltaTime;
        }

        // The order matters. A root-motion sequence overrides everything; climbing comes before
        // swimming; and GroundCheck must update Grounded and jumpState before JumpCheck reads
        // them.
        if (RootAnimationCheck()) return;

        if (ClimbCheck()) return;

        if (SwimmingCheck(Time.deltaTime)) return;

        GroundCheck();
        if (JumpCheck()) return;

        if (moveValue != Vector2.zero && Grounded && !slide)
        {
            var worldDirection = CalculateWorldMoveVector_HorizontalMove(moveValue);
            var targetRot = Quaternion.LookRotation(new Vector3(worldDirection.x, 0, worldDirection.z));
            // rotationSpeed is in degrees per second, because RotateTowards takes a maximum angle
            // step.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, Time.deltaTime * rotationSpeed);

            // Sprint is called twice this frame, and either call may start the cooldown.
            speed = Sprint() ? speedRun : speedWalk;
            transform.position += transform.forward.normalized * Time.deltaTime * speed;
            // idle_blend is 0 when standing, 1 when walking and 2 when running; swimming uses 4
            // and 5.
            animator.SetFloat("idle_blend", speed == speedRun ? 2 : 1);

            if (Sprint())
            {
                // Sprinting costs 1/20 per second, so a full bar lasts 20 s. Walking recovers 1/10
                // per second and standing recovers 1 per second.
                stamina -= Time.deltaTime / 20;
            }
            else if(stamina < 1)
            {
                stamina += Time.deltaTime / 10;
            }
        }
        else
        {
            if (stamina < 1)
            {
                stamina += Time.deltaTime;
            }
            animator.SetFloat("idle_blend", 0);
        }
    }
    bool Sprint()
    {
        // The 5.5 s cooldown starts once, when stamina is exhausted and no cooldown is already
        // running.
        if(stamina <= 0 && sprintCooldown <= 0)
        {
            sprintCooldown = 5.5f;
        }
        return sprintAction.IsPressed() && stamina > 0 && sprintCooldown <= 0 && !slide;
    }
    /// <summary>
    /// The input is rotated about the vertical axis by the camera's yaw, taken as the signed angle
    /// from world +Z to the camera's flattened forward. For example, a camera looking along +X
    /// gives an angle of -90 degrees, which RotateFromY_Deg then applies.
    /// </summary>
    Vector3 CalculateWorldMoveVector_HorizontalMove(Vector2 moveValue)
    {
        var moveWorld = new Vector3(moveValue.x, 0, moveValue.y);
        var cam = Camera.main;
        Vector2 moveDirection = new Vector2(cam.transform.forward.x, cam.transform.forward.z);
        var angle = Vector2.SignedAngle(new Vector2(0, 1), moveDirection);

        return moveWorld.RotateFromY_Deg(angle);
    }
    /// <summary>
    /// Builds two camera-rotated versions of the input and projects each onto the player's up and
    /// right axes. The cosine of the angle equals the normalized dot product, and the four
    /// projections are summed.
    /// </summary>
    Vector3 CalculateWorldMoveVector_VerticalMove(Vector2 moveValue)
    {
        var moveWorld = new Vector3(moveValue.x, moveValue.y, 0);
        var cam = Camera.main;
        Vector2 moveDirection = new Vector2(cam.transform.up.x, cam.transform.up.y);
        var angle = Vector2.SignedAngle(new Vector2(1, 0), moveDirection);
        var axis_z = moveWorld.RotateFromZ_Deg(angle);

        var moveWorld_2 = new Vector3(moveValue.x, 0, moveValue.y);
        moveDirection = new Vector2(cam.transform.forward.x, cam.transform.forward.z);
        angle = Vector2.SignedAngle(new Vector2(0, 1), moveDirection);
        var axis_y = moveWorld_2.RotateFromY_Deg(angle);

        var camDot_1 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(axis_z, transform.up));
        var pDot_1 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(axis_z, transform.right));

        var camDot_2 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(axis_y, transform.up));
        var pDot_2 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(axis_y, transform.right));

        return transform.up * camDot_1 + transform.up * camDot_2 + transform.right * pDot_1 + transform.right * pDot_2;
    }

    void GroundCheck()
    {
        // While swimming, vertical position is frozen, so ground and fall tracking is skipped.
        if(swimming) return;

        // At the top of a jump, a single extra downward force of mass times jumpForce times 0.7 is
        // applied; with mass 1 and jumpForce 100 that is 70 N. fallStartY is also reset to the
        // peak, so fall damage is measured from there.
        if (!Grounded && rb.linearVelocity.y < 0 && lastY > 0)
        {
            rb.AddForce(Vector3.down * rb.mass * jumpForce * 0.7f);
            fallStartY = transform.position.y;
        }
        lastY = rb.linearVelocity.y;

        RaycastHit hit = new RaycastHit();
        // A 0.2-radius sphere is swept from 0.41 above the pivot down 0.3. Its lowest point
        // reaches about 0.09 below the pivot, so ground within that distance counts.
        var hasCast = Physics.SphereCast(transform.position + Vector3.up * 0.41f, 0.2f, Vector3.down,
            out hit, 0.3f,walkableLayers);

        if(Grounded && !hasCast)
        {
            switch (jumpState)
            {
                // Walking off a ledge, as opposed to jumping, becomes a free fall only after 0.5
                // s, so small steps down do not trigger the fall animation.
                case 0:
                    freeFallTimer += Time.deltaTime;
                    if (freeFallTimer < 0.5f)
                    {
                        return;
                    }
                    animator.SetBool("grounded", false);
                    animator.SetBool("free_fall", true);
                    Grounded = false;
                    fallStartY = transform.position.y;
                    return;
                default:
                    // A jump that leaves the ground moves to state 2, which allows it to land.
                    jumpState = 2;
                    Grounded = false;
                    return;
            }
        }
        else if(hasCast && !Grounded)
        {
            if((animator.GetBool("free_fall")) || jumpState == 2)
            {
                // A landing is accepted only once the body has stopped rising. For example, a fall
                // from fallStartY 10 to 6 covers 4, which is more than 3.5, and kills; a fall from
                // 10 to 7 lands normally.
                if (rb.linearVelocity.y <= 0.001f)
                {
                    if (fallStartY - transform.position.y > 3.5f)
                    {
                        Death();
                        return;
                    }
                    else
                    {
                        animator.SetBool("free_fall", false);
                        animator.SetBool("jump", false);
                        animator.SetBool("grounded", true);
                        waitGroundedAnimationTimer = 0.25f;
                        freeFallTimer = 0;
                        Grounded = true;
                        jumpState = 0;
                        StepSound();
                    }
                }
            }
        }

        if(waitGroundedAnimationTimer > 0)
        {
            waitGroundedAnimationTimer -= Time.deltaTime;
        }

        if (hasCast)
        {
            // slide stays true unless at least one hit under the feet has a normal within
            // walkableAngle of up. With 45 degrees, a 30-degree slope clears it, while a 50-degree
            // slope alone keeps it set.
            slide = true;
            RaycastHit[] hits = Physics.SphereCastAll(transform.position, 0.15f, Vector3.down,
                0.1f, walkableLayers, QueryTriggerInteraction.Ignore);
            foreach (var h in hits)
            {
                var angle = Vector3.Angle(Vector3.up, h.normal);
                if (angle < walkableAngle) slide = false;
            }
        }
        else
        {
            slide = false;
        }
    }
    /// <summary>
    /// Returning true stops Update from walking this frame. A jump in progress or a free fall
    /// always returns true, so there is no air control beyond jumpVector.
    /// </summary>
    bool JumpCheck()
    {
        if (swimming) return false;

        var moveValue = moveAction.ReadValue<Vector2>();
        if (jumpState > 0)
        {
            transform.position += jumpVector * Time.deltaTime * speed * 1f;

            if (stamina < 1) stamina += Time.deltaTime / 10;
            return true;
        }

        if (animator.GetBool("free_fall"))
        {
            return true;
        }

        if (jumpAction.IsPressed())
        {
            if (!jumpPressed && waitGroundedAnimationTimer <= 0)
            {
                jumpPressed = true;
                fallStartY = transform.position.y;

                // Jumping while climbing drops off the wall into a free fall. Setting lastY to 1
                // makes the next GroundCheck treat the descent as a jump peak, adding the downward
                // force and resetting fallStartY.
                if (climbing)
                {
                    ClimbingFinish();
                    animator.SetBool("grounded", false);
                    animator.SetBool("free_fall", true);
                    Grounded = false;
                    lastY = 1;
                }
                else
                {                    
                    var timeValue = 0.05f;
                    // jumpPressed is already latched here, so a jump refused for lack of stamina
                    // needs a fresh press.
                    if (stamina <= 0) return false;
                    // Below 0.05 stamina the jump is scaled down. For example, stamina 0.02 gives
                    // percent 0.4: stamina drops by 0.02 to 0, and the upward velocity is 40% of
                    // full.
                    var percent = Mathf.Min(stamina, timeValue) / timeValue;
                    stamina -= percent * timeValue;

                    Vector3 moveWorld = new Vector3(moveValue.x, 0, moveValue.y);
                    var cam = Camera.main;
                    Vector2 moveDirection = new Vector2(cam.transform.forward.x, cam.transform.forward.z);
                    var angle = Vector2.SignedAngle(new Vector2(0, 1), moveDirection);

                    var worldDirection = moveWorld.RotateFromY_Deg(angle);
                    var targetRot = Quaternion.LookRotation(new Vector3(worldDirection.x, 0, worldDirection.z));
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, Time.deltaTime * rotationSpeed);
                    // The upward velocity change is the square root of -4 times gravity.y. With
                    // gravity at -9.81 that is about 6.26 m/s, which rises about 2 units.
                    rb.AddForce(Vector3.up * Mathf.Sqrt(-4f * Physics.gravity.y) * percent, ForceMode.VelocityChange);
                    animator.SetBool("grounded", false);
                    animator.SetBool("jump", true);
                    jumpVector = moveValue == Vector2.zero ? Vector3.zero :  transform.forward.normalized;
                    jumpState = 1;
                }
                return true;

            }
        }
        else
        {
            if (jumpPressed) jumpPressed = false;
        }

        return false;
    }
    /// <summary>
    /// Returning true hands the frame over to swimming.
    /// </summary>
    bool SwimmingCheck(float deltaTime)
    {
        var moveValue = moveAction.ReadValue<Vector2>();
        // With checkWater off, swimming is never entered.
        if (!checkWater) return false;

        if(swimming)
        {
            // The ray starts 0.15 above water level, 0.35 ahead of the body, and reaches down to
            // swimLevelY. Walkable ground found there ends swimming with the climb_up root
            // animation, whose rebuilt Rigidbody drops the vertical freeze.
            if(Physics.Raycast(transform.position.ToY(waterLevelY + 0.15f) + transform.forward.normalized * 0.35f,
                Vector3.down, out RaycastHit hit, 0.15f + waterLevelY - swimLevelY, walkableLayers))
            {
                if(Vector3.Angle(Vector3.up, hit.normal) < walkableAngle)
                {
                    animator.SetFloat("idle_blend", 0);
                    swimming = false;
                    Grounded = true;
                    StartRootAnimation(transform.rotation, 0, () => animator.SetTrigger("climb_up"), null);
                    return false;
                }
            }

            stamina -= deltaTime / maxTimeInWaterSec;

            if (stamina < 0)
            {
                Death();
                return true;
            }

            if (moveValue == Vector2.zero)
            {
                animator.SetFloat("idle_blend", 4);
            }
            else
            {
                Vector3 worldDirection = CalculateWorldMoveVector_HorizontalMove(moveValue);
                var targetRot = Quaternion.LookRotation(new Vector3(worldDirection.x, 0, worldDirection.z));
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, Time.deltaTime * rotationSpeed);
                transform.position += worldDirection.normalized * swimmingSpeed * Time.deltaTime;
                animator.SetFloat("idle_blend", 5);
            }

            return true;
        } 
        else if(transform.position.y < waterLevelY)
        {
            // Between water level and swim level, the splash sound plays only while the body is
            // jumping or falling.
            if (jumpState > 1 || animator.GetBool("free_fall"))
            {
                AudioManager2.main.PlayAudioInWorld("water-jump", AudioType.World, transform.position);
            }
        }

        if(transform.position.y < swimLevelY)
        {
            swimming = true;
            animator.SetBool("jump", false);
            animator.SetBool("free_fall", false);
            animator.SetBool("grounded", true);
            jumpState = 0;
            jumpVector = Vector3.zero;
            slide = false;
            // Freezing Y keeps the swimmer at swim height; gravity no longer moves the body.
            rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            rb.Sleep();
            return true;
        }

        return false;
    }

    bool RootAnimationCheck() => rootAnimationCor != null;
    public void FinishSpecialAnimation()
    {
        finishSpecialAnimation = true;
    }
    void StartRootAnimation(Quaternion targetRotation, float time, UnityAction startAction, UnityAction finishAction)
    {
        // Starting a new sequence stops the previous coroutine without running its finish steps.
        if(rootAnimationCor != null) StopCoroutine(rootAnimationCor);
        rootAnimationCor = StartCoroutine(RootAnimationCoroutine(targetRotation, time, startAction, finishAction));
    }
    IEnumerator RootAnimationCoroutine(Quaternion targetRotation, float time, UnityAction startAction, UnityAction finishAction)
    {
        startAction?.Invoke();
        // The Rigidbody is removed so physics does not fight root motion; a fresh one is added
        // after the loop.
        Destroy(rb);
        animator.applyRootMotion = true;
        float timer = 0;
        Quaternion startRot = transform.rotation;
        // The loop waits for FinishSpecialAnimation. With a nonzero time, the rotation moves
        // toward the target: with time 1.5 it is halfway after 0.75 s, and Lerp clamps beyond
        // that. A time of 0 leaves the rotation alone.
        while (!finishSpecialAnimation)
        {
            timer += Time.deltaTime;
            if(time != 0) transform.rotation = Quaternion.Lerp(startRot, targetRotation, timer / time);
            yield return new WaitForEndOfFrame();
        }
        if (time != 0) transform.rotation = targetRotation;
        animator.applyRootMotion = false;

        // The new body starts from component defaults plus a rotation freeze.
        rb = gameObject.AddComponent<Rigidbody>();
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        radollController.mainRB = rb;

        animator.SetFloat("idle_blend", 0);
        finishSpecialAnimation = false; 
        finishAction?.Invoke();
        rootAnimationCor = null;
    }

    void Death()
    {
        // This guard stops a second ragdoll activation and a second reload.
        if (death) return;
        death = true;
        radollController.ActivateRagdoll(false);
        // The current scene reloads by name after a delay of 3 passed to StartTimer.
        this.StartTimer(3, () =>
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        });
    }

    private void OnCollisionEnter(Collision collision)
    {
        // A collider already in the list is not added again.
        if (HasCollision(collision)) return;

        for (int i = 0; i < collision.contacts.Length; i++)
        {
            var angle = Vector3.Angle(collision.contacts[i].normal, Vector3.up);
            
            // Only contacts whose normal is within 30 degrees of up mark the collider as ground.
            if(angle < 30)
            {
                groundColliders.Add(collision.collider);
                break;
            }
        }
    }
    private void OnCollisionExit(Collision collision)
    {
        RemoveCollision(collision);
    }

    bool HasCollision(Collision collision)
    {
        for (int i = 0; i < groundColliders.Count; i++)
        {
            if (groundColliders[i] == collision.collider)
            {
                return true;
            }
        }

        return false;
    }
    void RemoveCollision(Collision collision)
    {
        // The loop runs backwards so RemoveAt does not skip entries; it also prunes destroyed
        // colliders, which compare equal to null.
        for (int i = groundColliders.Count - 1; i >= 0; i--)
        {
            if (groundColliders[i] == collision.collider || groundColliders[i] == null)
            {
                groundColliders.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Returns how far the curve for id advances over the next deltaTime of the layer-0 state. For
    /// example, with a 1 s clip at speed 1, normalizedTime 2.4 wraps to 0.4, and a 0.02 step gives
    /// curve(0.42) minus curve(0.4).
    /// </summary>
    float DeltaCurrentAnimatorState(string id, float deltaTime)
    {
        var animatorState = animator.GetCurrentAnimatorStateInfo(0);
        var curveData = animationCurves.GetDataByID(id);
        var clipTime = curveData.clip.length * animatorState.speed;

        var previousNormalizedTime = animatorState.normalizedTime % 1;
        var currentNormalizedTime = (previousNormalizedTime + deltaTime / clipTime);
        var diff = curveData.curve.Evaluate(currentNormalizedTime) - curveData.curve.Evaluate(previousNormalizedTime);

        return diff;
    }
    bool ClimbCheck()
    {
        var moveValue = moveAction.ReadValue<Vector2>();

        if (climbing)
        {
            // Sleeping the body every frame keeps gravity from pulling the climber off the wall.
            rb.Sleep();

            if (JumpCheck())
            {
                ClimbingFinish();
                return true;
            }

            if (moveValue == Vector2.zero)
            {
                animator.SetFloat("climb_speed", 0);
                // Hanging still costs 1/100 stamina per second, so a full bar lasts 100 s; moving
                // costs 1/20, so it lasts 20 s.
                stamina -= Time.deltaTime / 100;

                if(stamina < 0)
                {
                    ClimbingFinish();
                    return false;
                }

                return true;
            }

            stamina -= Time.deltaTime / 20;

            if (stamina < 0)
            {
                // Exhaustion while moving also sets a 3 s cooldown, which blocks grabbing again
                // because the not-climbing branch returns while the cooldown runs.
                sprintCooldown = 3f;
                ClimbingFinish();
                return false;
            }

            var dir = new Vector3(moveValue.x, 0, moveValue.y);
            dir = dir.normalized;

            // Step sizes come from animation curves, so movement follows the climbing clip.
            var ys = DeltaCurrentAnimatorState("climb_y", Time.deltaTime);
            var xs = DeltaCurrentAnimatorState("climb_x", Time.deltaTime);

            Vector3 pos;

            // Upward or sideways moves probe from climbUpCastPoint; downward moves probe from the
            // body's position.
            if (dir.z >= 0)
            {
                climb_up = true;
                pos = climbUpCastPoint.position + ((transform.right.normalized) * dir.x * climbingSpeed * xs) +
                    ((transform.up.normalized) * dir.z * climbingSpeed * ys);
            }
            else
            {
                climb_up = false;
                pos = transform.position + (transform.right.normalized) * dir.x * climbingSpeed * xs +
                    (transform.up.normalized) * dir.z * climbingSpeed * ys;
            }

            if (Physics.Raycast(pos, transform.forward, out RaycastHit hitPoint, 1.5f, climbingLayers))
            {
                // A climbing obstacle between the probe and the wall halts movement.
                if (Physics.Raycast(pos, transform.forward, out RaycastHit obstacleHit,
                    Vector3.Distance(hitPoint.point, pos), climbingObstacleLayers))
                {
                    animator.SetFloat("climb_speed", 0);
                    return true;
                }

                // A nearly flat surface, within 15 degrees of up and closer than 0.26, means the
                // top has been reached, so the mantle root animation starts.
                if (Vector3.Angle(hitPoint.normal, Vector3.up) < 15 && Vector3.Distance(hitPoint.point, pos) < 0.26f)
                {
                    ClimbingFinish(false);
                    StartRootAnimation(transform.rotation, 0, () => 
                    {
                        animator.SetFloat("climb_idle_blend", 1);
                        animator.SetBool("climb_on_top", true);

                    }, null);
                    return true;
                }


                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(-hitPoint.normal),
                    Time.deltaTime * 100);

                // The body is pushed out to keep a 0.2 gap; at distance 0.15 it moves 0.05 along
                // the wall normal.
                if (Vector3.Distance(pos, hitPoint.point) < 0.2f)
                    transform.position += hitPoint.normal.normalized * (0.2f - Vector3.Distance(pos, hitPoint.point));


                if (dir.z >= 0)
                {
                    if(dir.z == 0)
                    {
                        // Pure sideways input gives 1 or 3; input with an upward part gives 2 + x,
                        // and downward input gives 5 + x.
                        animator.SetFloat("climb_idle_blend", 2 + Mathf.Sign(dir.x));
                    }
                    else
                    {
                        animator.SetFloat("climb_idle_blend", 2 + dir.x);
                    }
                    
                    animator.SetFloat("climb_speed", 1);
                }
                else
                {
                    animator.SetFloat("climb_idle_blend", 5 + dir.x);
                    animator.SetFloat("climb_speed", 1);
                }

                lastClimbCollider = hitPoint.collider;

                return true;
            }
            else
            {
                // With no wall ahead, the climb continues but the animation pauses.
                animator.SetFloat("climb_speed", 0);
                return true;
            }
        }
        else
        {
            if (sprintCooldown > 0) return false;

            if (moveValue == Vector2.zero) return false;

            var moveWorld = CalculateWorldMoveVector_HorizontalMove(moveValue);

            // A climbable wall within 1 unit in the move direction, with nothing blocking it,
            // starts a climb facing into the wall.
            if (Physics.Raycast(climbUpCastPoint.position, moveWorld, out RaycastHit hitPoint, 1f, climbingLayers))
            {                
                if (Physics.Raycast(climbUpCastPoint.position, moveWorld, out RaycastHit obstacleHit,
                    Vector3.Distance(hitPoint.point, climbUpCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                ClimbingStart(hitPoint.collider);
                transform.rotation = Quaternion.LookRotation(-hitPoint.normal);
                return true;
            }

            // On the ground, a climbable surface within 0.3 ahead of climbDownCastPoint starts
            // climbing down a ledge, unless an obstacle lies below the body or in front. The
            // character turns over 1.5 s and starts climbing when the sequence ends.
            if (Grounded && Physics.Raycast(climbDownCastPoint.position, climbDownCastPoint.forward, out hitPoint, 0.3f, climbingLayers))
            {
                if (Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out RaycastHit obstacleHit,
                    Vector3.Distance(transform.position, climbDownCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                if (Physics.Raycast(climbDownCastPoint.position, climbDownCastPoint.forward, out obstacleHit,
                    Vector3.Distance(hitPoint.point, climbDownCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                StartRootAnimation(Quaternion.LookRotation(-hitPoint.normal), 1.5f, () =>
                    {
                        animator.SetFloat("climb_idle_blend", 1);
                        animator.SetBool("climb", true);
                        animator.SetBool("climb_down", true);
                    }, 
                    () =>
                    {
                        ClimbingStart(hitPoint.collider);
                        animator.SetBool("climb_down", false);
                    });
                return true;
            }

            return false;
        }
    }
    void ClimbingStart(Collider climbCollider)
    {
        climbing = true;
        animator.SetBool("free_fall", false);
        animator.SetFloat("climb_speed", 1);
        animator.SetFloat("climb_blend", 0);
        animator.SetBool("climb", true);
        animator.SetFloat("climb_idle_blend", 2);
        animator.SetBool("climb_on_top", false);

        lastClimbCollider = climbCollider;

        // Grabbing mid-jump cancels the jump and marks the body grounded, so landing logic does
        // not fire later.
        if (jumpState > 0)
        {
            jumpState = 0;
            animator.SetBool("jump", false);
            animator.SetBool("grounded", true);
            Grounded = true;
        }

        rb.Sleep();
        animator.applyRootMotion = true;
    }

    void ClimbingFinish(bool deactivateRootMotion = true)
    {
        climbing = false;

        // climb_blend keeps the last idle blend value for the exit animation.
        animator.SetFloat("climb_blend", animator.GetFloat("climb_idle_blend"));
        animator.SetBool("climb", false);
        animator.SetFloat("climb_idle_blend", 2);
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        // Pitch and roll picked up from facing the wall are cleared, keeping only yaw.
        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
        // Callers that start a root-motion sequence right away pass false, so root motion stays
        // on.
        if (deactivateRootMotion)
            animator.applyRootMotion = false;
    }
    public void StepSound()
    {
        if(checkWater && transform.position.y < waterLevelY)
        {
            AudioManager2.main.PlayAudioInWorld("step-water-1", AudioType.World, transform.position);
        }
        else
        {
            AudioManager2.main.PlayAudioInWorld("step-1", AudioType.World, transform.position);
        } 
    }
    public void SwimmingSound()
    {
        AudioManager2.main.PlayAudioInWorld("swim-1", AudioType.World, transform.position);
    }
    public void ClimbSound()
    {
        AudioManager2.main.PlayAudioInWorld("climb-1", AudioType.World, transform.position);
    }

    /// <summary>
    /// percent interpolates the multiplier, with Lerp clamping it to 0..1. The X gain is 50 times
    /// the multiplier and the Y gain is -25 times it. For example, endpoints 0.5 and 2 with percent
    /// 0.5 give 1.25, so X is 62.5 and Y is -31.25.
    /// </summary>
    public void SetupCameraSettings(float percent)
    {
        var controllers = cameraInput.Controllers;
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].Name == "Look Orbit X")
            {
                controllers[i].Input.Gain = 50 * Mathf.Lerp(cameraInputMultiplierMinMax.x, cameraInputMultiplierMinMax.y, percent);
            }

            if (controllers[i].Name == "Look Orbit Y")
            {
                controllers[i].Input.Gain = -25 * Mathf.Lerp(cameraInputMultiplierMinMax.x, cameraInputMultiplierMinMax.y, percent);
            }
        }
    }
}
