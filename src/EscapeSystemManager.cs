/*
 * Runs two escape puzzles from one per-frame loop. In the kitchen, the back door stays blocked
 * until two planks are knocked loose while the player holds the crowbar. At the main door, hinge
 * screws come out only while the player holds the screwdriver, and the second screw group waits
 * until boxes are cleared and a cupboard is pushed. Update advances both sequences, then counts
 * down four message timers and fades their UI through CanvasGroup alpha. GetInteractText and
 * TryInteract reach the same lookups and actions as the raycast path. Opening an unblocked door
 * latches isEscaped and loads that door's next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EscapeSystemManager : MonoBehaviour
{
    /// <summary>
    /// Inspector-set state for the kitchen escape. Once isEscaped is true, UpdateKitchenBackDoor
    /// returns immediately and nothing here is touched again.
    /// </summary>
    [System.Serializable]
    public class KitchenBackDoorData
    {
        [Header("Door (opens once both planks have fallen)")]
        public DoorInteract backDoorLock;

        [Header("Crowbar / Player")]
        public PickupManager pickupManager;
        public GameObject crowbarObject;
        public Camera playerCamera;

        [Header("Planks")]
        public PlankData plank1;
        public PlankData plank2;

        [Header("UI — shown/hidden while looking")]
        public GameObject removePlankUI;
        public GameObject needCrowbarUI;

        [Header("Completion")]
        public string nextSceneName;
        public bool isEscaped;

        public float interactionDistance = 3f;

        /// <summary>
        /// A slot counts as done if it is unassigned, has no object, or has fallen. With both slots
        /// empty, the door is therefore never blocked.
        /// </summary>
        public bool BothPlanksFallen()
        {
            bool p1Done = plank1 == null || plank1.plankObject == null || plank1.hasFallen;
            bool p2Done = plank2 == null || plank2.plankObject == null || plank2.hasFallen;
            return p1Done && p2Done;
        }
    }

    [System.Serializable]
    public class PlankData
    {
        public GameObject plankObject;
        public bool hasFallen;
        /// <summary>
        /// Used both as the downward impulse and as the scale of the random spin in RemovePlank.
        /// </summary>
        public float fallForce = 2f;
    }

    [System.Serializable]
    public class MainDoorData
    {
        [Header("Door (deactivates once both hinges are unscrewed — this IS the escape)")]
        public DoorInteract mainDoorLock;

        [Header("Screwdriver / Player")]
        public PickupManager pickupManager;
        public GameObject screwdriverObject;
        public Camera playerCamera;
        public Transform player;

        [Header("Screw Group 1 (always unscrewable)")]
        public ScrewData[] screwGroup1;

        [Header("Screw Group 2 (locked until cupboard is pushed AND Group 1 is done)")]
        public ScrewData[] screwGroup2;
        /// <summary>
        /// Set by every unscrew and cleared in UpdateMainDoor once the player stands
        /// runAwayDistance or more from the door.
        /// </summary>
        [HideInInspector]
        public bool waitingForRunAway;

        [Header("UI — shown when attempting interaction without a screwdriver")]
        public GameObject needScrewdriverUI;

        [Header("Cupboard")]
        public GameObject cupboardInteractObject;
        public Transform cupboardTargetPosition;
        public AudioSource cupboardAudioSource;
        public AudioClip cupboardPushSound;
        public bool cupboardPushed;

        [Header("Cubes — each just needs to be picked up at least once, then set down anywhere (even back near the cupboard)")]
        public GameObject[] cubes;
        /// <summary>
        /// Parallel to cubes by index. Start sizes it, and UpdateCubeMessages rebuilds it, all
        /// false, if the lengths ever differ.
        /// </summary>
        [HideInInspector]
        public bool[] cubeEverPickedUp;
        [HideInInspector]
        public bool shownBoxMessage;
        [HideInInspector]
        public bool shownAllPlacedMessage;

        [Header("UI — 'too heavy' message (shown when interacting with cupboard before boxes are removed)")]
        public GameObject cupboardTooHeavyUI;

        [Header("UI — 'keep boxes in room' message (shown once, first time you pick up a box)")]
        public GameObject keepBoxesUI;

        [Header("UI — 'can shift cupboard' message (shown once, when all boxes are placed)")]
        public GameObject canShiftCupboardUI;

        [Header("Completion")]
        public string nextSceneName;
        public bool isEscaped;

        public float interactionDistance = 3f;

        [Header("Noise / Run Away (after unscrewing a hinge, must move this far from the door before continuing)")]
        public float runAwayDistance = 6f;

        public float cupboardMoveSpeed = 1f;
        public float messageDisplayTime = 3f;

        /// <summary>
        /// Null groups, null entries and entries without an object count as done, so a door with no
        /// screws configured is never blocked.
        /// </summary>
        public bool AllScrewsRemoved()
        {
            if (!GroupDone(screwGroup1)) return false;
            if (!GroupDone(screwGroup2)) return false;
            return true;
        }

        /// <summary>
        /// Group 2 unlocks once the cupboard is pushed and every group 1 screw is out.
        /// </summary>
        public bool Group2Unlocked()
        {
            return cupboardPushed && GroupDone(screwGroup1);
        }

        /// <summary>
        /// An empty or null array passes. Only a live screw object with isUnscrewed still false can
        /// fail the group.
        /// </summary>
        private bool GroupDone(ScrewData[] group)
        {
            if (group == null) return true;
            foreach (var s in group)
            {
                if (s != null && s.screwObject != null && !s.isUnscrewed) return false;
            }
            return true;
        }
    }

    [System.Serializable]
    public class ScrewData
    {
        public GameObject screwObject;
        [HideInInspector]
        public bool isUnscrewed;
        /// <summary>
        /// Degrees of yaw applied on top of the screw's starting local rotation.
        /// </summary>
        public float openAngle = 45f;
        /// <summary>
        /// Multiplier on the 0..1 animation progress per second. For example, 5 finishes in about
        /// 0.2 s.
        /// </summary>
        public float rotationSpeed = 5f;
    }

    [System.Serializable]
    public class LetHimRobData
    {
        public string notes = "Not built yet";
    }

    /// <summary>
    /// Update and the interaction hooks dereference these without null checks.
    /// </summary>
    public KitchenBackDoorData kitchenBackDoor = new KitchenBackDoorData();
    public MainDoorData mainDoor = new MainDoorData();
    public LetHimRobData letHimRob = new LetHimRobData();

    public EscapeType selectedEscape;

    [Header("UI Transition Settings")]
    [Tooltip("Speed at which UI messages fade in and out")]
    public float uiFadeSpeed = 10f;

    /// <summary>
    /// Seconds left to show each timed message. Any value above zero means visible.
    /// </summary>
    private float tooHeavyTimer, keepBoxesTimer, canShiftTimer, needScrewdriverTimer;

    /// <summary>
    /// Every prompt begins hidden at alpha 0, so the first fade-in starts from nothing.
    /// </summary>
    void Start()
    {
        // If they exist already (set as children under Canvas), hook them up
        // but start invisible/inactive.
        InitUI(mainDoor?.needScrewdriverUI);
        InitUI(mainDoor?.cupboardTooHeavyUI);
        InitUI(mainDoor?.keepBoxesUI);
        InitUI(mainDoor?.canShiftCupboardUI);
        InitUI(kitchenBackDoor?.removePlankUI);
        InitUI(kitchenBackDoor?.needCrowbarUI);

        if (mainDoor != null && mainDoor.cubes != null)
        {
            // Gives each cube a "picked up at least once" flag, all false.
            mainDoor.cubeEverPickedUp = new bool[mainDoor.cubes.Length];
        }
    }

    /// <summary>
    /// Adds a CanvasGroup if one is missing, because UpdateUISmooth fades by alpha.
    /// </summary>
    void InitUI(GameObject ui)
    {
        if (ui == null) return;

        CanvasGroup group = ui.GetComponent<CanvasGroup>();
        if (group == null)
            group = ui.AddComponent<CanvasGroup>();

        group.alpha = 0f;
        ui.SetActive(false);
    }

    /// <summary>
    /// Interaction updates run first so a message triggered this frame is already counted by the
    /// timers and fades below. The kitchen prompts are faded inside UpdatePlankUI instead of here.
    /// </summary>
    void Update()
    {
        UpdateKitchenBackDoor();
        UpdateMainDoor();
        
        // Process timers
        TickTimer(ref tooHeavyTimer);
        TickTimer(ref keepBoxesTimer);
        TickTimer(ref canShiftTimer);
        TickTimer(ref needScrewdriverTimer);

        // Handle UI smoothly for timed messages
        UpdateUISmooth(mainDoor.cupboardTooHeavyUI, tooHeavyTimer > 0f);
        UpdateUISmooth(mainDoor.keepBoxesUI, keepBoxesTimer > 0f);
        UpdateUISmooth(mainDoor.canShiftCupboardUI, canShiftTimer > 0f);
        UpdateUISmooth(mainDoor.needScrewdriverUI, needScrewdriverTimer > 0f);
    }

    /// <summary>
    /// The timer may step slightly below zero. Callers only test &gt; 0, so that is the same as
    /// off.
    /// </summary>
    void TickTimer(ref float timer)
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Fades alpha linearly toward the target. For example, with uiFadeSpeed 10 at 60 fps each
    /// frame moves about 0.167, so a full fade takes about 6 frames (0.1 s). Hiding deactivates the
    /// object once alpha reaches 0.01 or less. Showing an inactive object resets alpha to 0 first
    /// so it never pops in.
    /// </summary>
    void UpdateUISmooth(GameObject ui, bool shouldShow)
    {
        if (ui == null) return;

        CanvasGroup group = ui.GetComponent<CanvasGroup>();
        if (group == null) group = ui.AddComponent<CanvasGroup>();

        if (shouldShow)
        {
            if (!ui.activeSelf)
            {
                ui.SetActive(true);
                group.alpha = 0f;
            }
            group.alpha = Mathf.MoveTowards(group.alpha, 1f, Time.deltaTime * uiFadeSpeed);
        }
        else
        {
            if (ui.activeSelf)
            {
                group.alpha = Mathf.MoveTowards(group.alpha, 0f, Time.deltaTime * uiFadeSpeed);
                if (group.alpha <= 0.01f)
                {
                    group.alpha = 0f;
                    ui.SetActive(false);
                }
            }
        }
    }

    // -----------------------------------------------
    // KITCHEN BACKDOOR (runs continuously in its own scene)
    // -----------------------------------------------

    void UpdateKitchenBackDoor()
    {
        KitchenBackDoorData k = kitchenBackDoor;
        if (k.isEscaped) return;

        UpdatePlankUI(k);

        // Without an assigned lock, planks can still fall but no escape is ever detected.
        if (k.backDoorLock != null)
        {
            if (!k.BothPlanksFallen())
            {
                // Planks still in the way - door stays locked.
                k.backDoorLock.isBlocked = true;
            }
            else
            {
                k.backDoorLock.isBlocked = false;

                // isOpen comes from DoorInteract. Setting isEscaped stops this method on later
                // frames, so LoadScene is requested once. An empty scene name just latches the
                // flag.
                if (k.backDoorLock.isOpen)
                {
                    k.isEscaped = true;
                    Debug.Log("[Kitchen] Escaped! Loading scene: " + k.nextSceneName);
                    if (!string.IsNullOrEmpty(k.nextSceneName))
                        SceneManager.LoadScene(k.nextSceneName);
                }
            }
        }
    }

    void UpdatePlankUI(KitchenBackDoorData k)
    {
        // Without a camera there is no look ray, so both plank prompts fade out.
        if (k.playerCamera == null)
        {
            UpdateUISmooth(k.removePlankUI, false);
            UpdateUISmooth(k.needCrowbarUI, false);
            return;
        }

        bool holdingCrowbar = HoldingCrowbar(k);

        Ray ray = new Ray(k.playerCamera.transform.position, k.playerCamera.transform.forward);
        bool lookingAtPlank = false;
        PlankData targetPlank = null;

        // Only the first collider hit counts, so anything between the camera and a plank hides its
        // prompt. plank1 is checked before plank2.
        if (Physics.Raycast(ray, out RaycastHit hit, k.interactionDistance))
        {
            if (k.plank1 != null && k.plank1.plankObject != null && !k.plank1.hasFallen &&
                hit.collider.gameObject == k.plank1.plankObject)
            {
                lookingAtPlank = true;
                targetPlank = k.plank1;
            }
            else if (k.plank2 != null && k.plank2.plankObject != null && !k.plank2.hasFallen &&
                     hit.collider.gameObject == k.plank2.plankObject)
            {
                lookingAtPlank = true;
                targetPlank = k.plank2;
            }
        }

        // Remove Plank: show ONLY when crowbar is held and looking at plank
        UpdateUISmooth(k.removePlankUI, lookingAtPlank && holdingCrowbar);
        
        // Need Crowbar: show ONLY when NOT holding crowbar but looking at plank
        UpdateUISmooth(k.needCrowbarUI, lookingAtPlank && !holdingCrowbar);

        // E acts only on the frame it is pressed, and only while a crowbar-held look at a standing
        // plank is confirmed.
        if (lookingAtPlank && holdingCrowbar && Input.GetKeyDown(KeyCode.E))
        {
            RemovePlank(targetPlank);
        }
    }

    bool HoldingCrowbar(KitchenBackDoorData k)
    {
        return k.pickupManager != null && k.crowbarObject != null &&
               k.pickupManager.GetHeldObject() == k.crowbarObject;
    }

    /// <summary>
    /// hasFallen is set first, so from the next frame the raycast ignores this plank and
    /// BothPlanksFallen can unblock the door.
    /// </summary>
    void RemovePlank(PlankData plank)
    {
        plank.hasFallen = true;

        Rigidbody rb = plank.plankObject.GetComponent<Rigidbody>();
        if (rb == null)
            rb = plank.plankObject.AddComponent<Rigidbody>();

        rb.isKinematic = false;
        rb.useGravity = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        // Continuous dynamic collision keeps the fast-falling plank from tunnelling through thin
        // floors.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // A small outward/downward push makes it fall convincingly instead of
        // floating in place or just sliding.
        rb.AddForce(Vector3.down * plank.fallForce + Random.insideUnitSphere * 0.5f, ForceMode.Impulse);
        rb.AddTorque(Random.insideUnitSphere * plank.fallForce, ForceMode.Impulse);
    }

    // -----------------------------------------------
    // MAIN DOOR (runs continuously in the main scene - this is the escape)
    // -----------------------------------------------

    void UpdateMainDoor()
    {
        MainDoorData m = mainDoor;
        if (m.isEscaped) return;

        // Cube flags update before the cupboard check so a cube set down this frame already counts
        // toward "all placed".
        UpdateCubeMessages(m);
        UpdateCupboardUI(m);

        // Waiting for the player to move away after making noise from an unscrew.
        if (m.waitingForRunAway)
        {
            // If the player or the lock is unassigned, the flag can never clear here.
            if (m.player != null && m.mainDoorLock != null &&
                Vector3.Distance(m.player.position, m.mainDoorLock.transform.position) >= m.runAwayDistance)
            {
                m.waitingForRunAway = false;
            }
        }

        // Group 1 is always unlocked; group 2 only once the cupboard is pushed and group 1 is out.
        UpdateScrewGroupUI(m, m.screwGroup1, true);
        // Group2Unlocked is re-evaluated every frame, so group 2 opens on the frame after the
        // cupboard push and the last group 1 screw.
        UpdateScrewGroupUI(m, m.screwGroup2, m.Group2Unlocked());

        if (m.mainDoorLock != null)
        {
            // Recomputed every frame, so the door stays blocked until the last screw is marked,
            // not until its animation ends.
            m.mainDoorLock.isBlocked = !m.AllScrewsRemoved();

            if (m.AllScrewsRemoved() && m.mainDoorLock.isOpen && !m.isEscaped)
            {
                m.isEscaped = true;
                Debug.Log("[MainDoor] Door opened after all screws removed. Escaped! Loading scene: " + m.nextSceneName);
                if (!string.IsNullOrEmpty(m.nextSceneName))
                    SceneManager.LoadScene(m.nextSceneName);
            }
        }
    }

    void UpdateScrewGroupUI(MainDoorData m, ScrewData[] group, bool unlocked)
    {
        if (group == null) return;
        foreach (var s in group) UpdateScrewUI(m, s, unlocked);
    }

    /// <summary>
    /// Each screw casts its own ray, so a group of N screws costs N raycasts per frame, and at most
    /// one of them can match. A locked screw returns here without any message.
    /// </summary>
    void UpdateScrewUI(MainDoorData m, ScrewData screw, bool unlocked)
    {
        if (screw == null || screw.screwObject == null || screw.isUnscrewed) return;

        if (m.playerCamera == null || !unlocked) return;

        Ray ray = new Ray(m.playerCamera.transform.position, m.playerCamera.transform.forward);
        bool lookingAtScrew = false;

        if (Physics.Raycast(ray, out RaycastHit hit, m.interactionDistance))
            lookingAtScrew = hit.collider.gameObject == screw.screwObject;

        if (!lookingAtScrew) return;

        // Pressing E without the screwdriver restarts the "need screwdriver" timer instead of
        // acting.
        if (Input.GetKeyDown(KeyCode.E))
        {
            if (HoldingScrewdriver(m))
                UnscrewScrew(m, screw);
            else
                ShowTimedUI(ref needScrewdriverTimer, m.messageDisplayTime);
        }
    }

    bool HoldingScrewdriver(MainDoorData m)
    {
        return m.pickupManager != null && m.screwdriverObject != null &&
               m.pickupManager.GetHeldObject() == m.screwdriverObject;
    }

    /// <summary>
    /// The screw is marked removed before its rotation starts, so door and group checks see it gone
    /// immediately.
    /// </summary>
    void UnscrewScrew(MainDoorData m, ScrewData screw)
    {
        screw.isUnscrewed = true;
        m.waitingForRunAway = true;

        Debug.Log("[MainDoor] Screw removed: " + screw.screwObject.name + " — noise made, run away before continuing.");
        StartCoroutine(RotateScrewOpen(screw));
    }

    /// <summary>
    /// Each frame t grows by deltaTime times rotationSpeed. Slerp clamps t to 1, so the final step
    /// lands exactly on the target.
    /// </summary>
    System.Collections.IEnumerator RotateScrewOpen(ScrewData screw)
    {
        Quaternion start = screw.screwObject.transform.localRotation;
        Quaternion target = Quaternion.Euler(0f, screw.openAngle, 0f) * start;

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * screw.rotationSpeed;
            screw.screwObject.transform.localRotation = Quaternion.Slerp(start, target, t);
            yield return null;
        }
    }

    /// <summary>
    /// With no cubes configured, this returns true and the cupboard can be pushed at once. A flag
    /// array of the wrong length counts as not placed.
    /// </summary>
    bool AllCubesPlaced(MainDoorData m)
    {
        if (m.cubes == null || m.cubes.Length == 0) return true;
        if (m.cubeEverPickedUp == null || m.cubeEverPickedUp.Length != m.cubes.Length) return false;

        // A cube only counts as "placed" once it's been picked up at least once
        // AND it's no longer in the player's hand AND it's no longer inside the
        // cupboard's spot.
        GameObject heldObject = m.pickupManager != null ? m.pickupManager.GetHeldObject() : null;
        // The cupboard's collider bounds act as the zone where a cube still counts as blocking.
        Collider cupboardZone = m.cupboardInteractObject != null
            ? m.cupboardInteractObject.GetComponent<Collider>()
            : null;

        for (int i = 0; i < m.cubes.Length; i++)
        {
            if (m.cubes[i] == null) continue;

            if (!m.cubeEverPickedUp[i]) return false;

            if (m.cubes[i] == heldObject) return false;

            // The check uses the world-space bounding box, so a cube whose pivot sits anywhere
            // inside that box, even beside an angled cupboard, is still "not placed".
            if (cupboardZone != null && cupboardZone.bounds.Contains(m.cubes[i].transform.position))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Records which cubes have been in the player's hand and raises the one-time "keep boxes" and
    /// repeatable "can shift" messages.
    /// </summary>
    void UpdateCubeMessages(MainDoorData m)
    {
        if (m.cubes == null || m.cubes.Length == 0) return;
        // Without a pickup manager no cube is ever flagged, so AllCubesPlaced stays false while
        // any cube exists.
        if (m.pickupManager == null) return;

        // Rebuilding on a size mismatch clears every earlier pickup.
        if (m.cubeEverPickedUp == null || m.cubeEverPickedUp.Length != m.cubes.Length)
            m.cubeEverPickedUp = new bool[m.cubes.Length];

        GameObject heldObject = m.pickupManager.GetHeldObject();

        // Flag any cube that's currently in the player's hand.
        if (heldObject != null)
        {
            for (int i = 0; i < m.cubes.Length; i++)
            {
                if (m.cubes[i] == heldObject && !m.cubeEverPickedUp[i])
                {
                    m.cubeEverPickedUp[i] = true;

                    // shownBoxMessage is never reset, so this message appears at most once per
                    // load of the component.
                    if (!m.shownBoxMessage)
                    {
                        m.shownBoxMessage = true;
                        ShowTimedUI(ref keepBoxesTimer, m.messageDisplayTime);
                    }
                }
            }
        }

        bool allPlaced = AllCubesPlaced(m);

        // Becomes true on the first frame every cube is out of hand and out of the cupboard zone.
        if (allPlaced && !m.shownAllPlacedMessage)
        {
            // Set the instant the player places the last cube.
            m.shownAllPlacedMessage = true;
            ShowTimedUI(ref canShiftTimer, m.messageDisplayTime);
        }
        else if (!allPlaced)
        {
            // Picked back up something - allow the message to trigger again
            // the next time everything's placed.
            m.shownAllPlacedMessage = false;
        }
    }

    /// <summary>
    /// Acts only on the frame E is pressed while the ray hits the unpushed cupboard. Pressing too
    /// early shows the "too heavy" message.
    /// </summary>
    void UpdateCupboardUI(MainDoorData m)
    {
        if (m.cupboardInteractObject == null || m.cupboardPushed) return;
        if (m.playerCamera == null) return;

        Ray ray = new Ray(m.playerCamera.transform.position, m.playerCamera.transform.forward);
        bool lookingAtCupboard = false;

        if (Physics.Raycast(ray, out RaycastHit hit, m.interactionDistance))
            lookingAtCupboard = hit.collider.gameObject == m.cupboardInteractObject;

        if (!lookingAtCupboard) return;

        if (!Input.GetKeyDown(KeyCode.E)) return;

        if (!AllCubesPlaced(m))
        {
            ShowTimedUI(ref tooHeavyTimer, m.messageDisplayTime);
            Debug.Log("[MainDoor] Cupboard too heavy — not all boxes removed yet.");
            return;
        }

        PushCupboard(m);
    }

    void ShowTimedUI(ref float timer, float displayTime)
    {
        timer = displayTime;
    }

    /// <summary>
    /// cupboardPushed is set immediately, so group 2 unlocks whether or not the cupboard finishes
    /// moving.
    /// </summary>
    void PushCupboard(MainDoorData m)
    {
        m.cupboardPushed = true;
        Debug.Log("[MainDoor] Cupboard pushed — Hinge 2 unlocked.");

        if (m.cupboardPushSound != null)
        {
            if (m.cupboardAudioSource != null)
            {
                m.cupboardAudioSource.PlayOneShot(m.cupboardPushSound);
            }
            else
            {
                // With no AudioSource assigned, the clip plays once at the cupboard's position
                // instead.
                AudioSource.PlayClipAtPoint(m.cupboardPushSound, m.cupboardInteractObject.transform.position);
            }
        }

        // Without a target position, the cupboard stays in place but still counts as pushed.
        if (m.cupboardTargetPosition != null)
            StartCoroutine(MoveCupboard(m));
    }

    /// <summary>
    /// Moves at a constant cupboardMoveSpeed per second, then snaps once within 0.01. For example,
    /// 2 m at speed 1 takes about 2 s.
    /// </summary>
    System.Collections.IEnumerator MoveCupboard(MainDoorData m)
    {
        Transform cupboard = m.cupboardInteractObject.transform;
        Vector3 target = m.cupboardTargetPosition.position;

        while (Vector3.Distance(cupboard.position, target) > 0.01f)
        {
            cupboard.position = Vector3.MoveTowards(cupboard.position, target, m.cupboardMoveSpeed * Time.deltaTime);
            yield return null;
        }
        cupboard.position = target;
    }

    // -----------------------------------------------
    // INTERACTION HOOKS
    // -----------------------------------------------

    PlankData FindPlank(GameObject obj)
    {
        // Matches by object only. Callers check hasFallen themselves.
        KitchenBackDoorData k = kitchenBackDoor;
        if (k.plank1 != null && k.plank1.plankObject == obj) return k.plank1;
        if (k.plank2 != null && k.plank2.plankObject == obj) return k.plank2;
        return null;
    }

    /// <summary>
    /// Group 1 always reports unlocked; group 2 only once the cupboard is pushed and group 1 is
    /// out, and until then its prompt is "Nothing to unscrew here yet".
    /// </summary>
    bool FindScrew(GameObject obj, out ScrewData screw, out bool unlocked)
    {
        // Group 1 is searched first, so an object listed in both groups is treated as an unlocked
        // group 1 screw.
        MainDoorData m = mainDoor;
        screw = FindScrewInGroup(m.screwGroup1, obj);
        if (screw != null) { unlocked = true; return true; }

        screw = FindScrewInGroup(m.screwGroup2, obj);
        if (screw != null) { unlocked = m.Group2Unlocked(); return true; }

        unlocked = false;
        return false;
    }

    /// <summary>
    /// Returns the first entry whose object matches, or null.
    /// </summary>
    ScrewData FindScrewInGroup(ScrewData[] group, GameObject obj)
    {
        if (group == null) return null;
        foreach (var s in group)
        {
            if (s != null && s.screwObject == obj) return s;
        }
        return null;
    }

    /// <summary>Prompt to show while the player looks at this Escape-typed
    /// object. Empty string hides the prompt.</summary>
    public string GetInteractText(EscapeInteractableType type, GameObject obj)
    {
        // The checks run in order, so the first one that applies sets the prompt. For example, a
        // fallen plank returns an empty prompt even when the crowbar is held.
        switch (type)
        {
            case EscapeInteractableType.Plank:
            {
                PlankData p = FindPlank(obj);
                if (p == null || p.hasFallen) return string.Empty;
                if (!HoldingCrowbar(kitchenBackDoor)) return "Need a crowbar to remove this plank";
                return "(E) Remove Plank";
            }
            case EscapeInteractableType.Screw:
            {
                ScrewData screw;
                bool unlocked;
                if (!FindScrew(obj, out screw, out unlocked)) return string.Empty;
                if (screw.isUnscrewed) return string.Empty;
                if (!unlocked) return "Nothing to unscrew here yet";
                if (!HoldingScrewdriver(mainDoor)) return "Need a screwdriver";
                return "(E) Unscrew";
            }
            case EscapeInteractableType.Cupboard:
                // This prompt ignores the boxes. The "too heavy" outcome only appears when the
                // player interacts.
                if (mainDoor.cupboardInteractObject != obj || mainDoor.cupboardPushed) return string.Empty;
                return "(E) Push Cupboard";
        }

        return string.Empty;
    }

    /// <summary>Called when the player interacts with the Escape-typed object.</summary>
    public void TryInteract(EscapeInteractableType type, GameObject obj)
    {
        // Performs the same actions as the raycast path in Update, for objects reached through the
        // interaction system.
        switch (type)
        {
            case EscapeInteractableType.Plank:
            {
                PlankData p = FindPlank(obj);
                if (p == null || p.hasFallen) return;
                // Pressing on a plank without the crowbar does nothing and shows no message.
                if (HoldingCrowbar(kitchenBackDoor)) RemovePlank(p);
                break;
            }
            case EscapeInteractableType.Screw:
            {
                ScrewData screw;
                bool unlocked;
                if (!FindScrew(obj, out screw, out unlocked)) return;
                // A locked group 2 screw ignores the press without showing any message.
                if (screw.isUnscrewed || !unlocked) return;

                if (HoldingScrewdriver(mainDoor))
                    UnscrewScrew(mainDoor, screw);
                else
                    ShowTimedUI(ref needScrewdriverTimer, mainDoor.messageDisplayTime);
                break;
            }
            case EscapeInteractableType.Cupboard:
                // The same push rules as UpdateCupboardUI: boxes must be cleared or the "too
                // heavy" timer starts.
                if (mainDoor.cupboardInteractObject != obj || mainDoor.cupboardPushed) break;
                if (!AllCubesPlaced(mainDoor))
                {
                    ShowTimedUI(ref tooHeavyTimer, mainDoor.messageDisplayTime);
                    Debug.Log("[MainDoor] Cupboard too heavy — not all boxes removed yet.");
                    break;
                }
                PushCupboard(mainDoor);
                break;
        }
    }
}
