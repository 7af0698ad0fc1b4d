/*
 * Builds the game's two scenes in code and runs the Engine frames that bring them up. Boot
 * registers one layout delegate per scene name, queues "Boot" and runs frames. LayOut is the
 * "Main" delegate: it creates each object, adds its components and sets their fields. Engine.Load
 * collects the components added while the delegate runs and wakes them only after it returns, so
 * every field set here is in place before any Awake or OnEnable. Add and Box create a named object
 * holding one component, and Box also gives it a layer and a box size.
 */
using System;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scenes "Boot" and "Main", laid out in code as the scene files would hold them: components are
/// added and their fields set, and they wake when the load is done.
/// </summary>
public static class MainScene
{
    /// <summary>Empties the engine stand-in, loads "Boot" and runs the frames that bring up "Main".</summary>
    public static void Boot()
    {
        // Reset also clears SceneManager.scenes and the input action list, so the scenes must be
        // registered after it; without it, objects and pending loads from an earlier run would
        // keep running.
        Engine.Reset();
        SceneManager.scenes["Boot"] = () => new GameObject("boot").AddComponent<LoadMainScene>();
        SceneManager.scenes["Main"] = LayOut;
        // This only queues the load; the Boot object is created at the start of the next
        // Engine.Frame.
        SceneManager.LoadScene("Boot", LoadSceneMode.Single);
        // 0.04 seconds is two frames: the first loads Boot and starts its behaviours, and a load
        // queued during that frame runs at the start of the second.
        Wait(0.04f);
    }

    /// <summary>Runs seconds of frames, 50 a second.</summary>
    public static void Wait(float seconds)
    {
        // The frame count is rounded half to even: 0.04 gives 2 frames and 1.5 gives 75, but 0.01
        // gives 0.5, which rounds to 0; zero or negative seconds run nothing.
        for (int i = 0; i < Math.Round(seconds * 50); i++)
            Engine.Frame(0.02f);
    }

    static void LayOut()
    {
        CinemachineFreeLook freeLook = Add<CinemachineFreeLook>("camera");
        // A full stick turns the rig 90 degrees a second about the up axis, and it sweeps the
        // vertical orbit value across its whole 0 to 1 range in one second.
        freeLook.m_XAxis.m_MaxSpeed = 90;
        freeLook.m_YAxis.m_MaxSpeed = 1;

        Collider body = Box<Collider>("player", Vector3.zero, new Vector3(1, 2, 1), 10);
        Transform groundChecker = new GameObject("ground checker").transform;
        // Setting the parent keeps the world position, so the checker sits at the player's centre
        // and moves with it.
        groundChecker.parent = body.transform;
        FollowTransform follower = Add<FollowTransform>("follower");
        follower.m_Target = body.transform;
        follower.m_Offset = new Vector3(0, 1, -1);
        Entity player = body.gameObject.AddComponent<Entity>();
        player.isPlayerControlled = true;
        player.m_FreeLook = freeLook;
        player.m_Collider = body;
        player.m_Rigidbody = body.gameObject.AddComponent<Rigidbody>();
        player.m_Animator = body.gameObject.AddComponent<Animator>();
        player.m_MoveSpace = freeLook.transform;
        player.m_GroundChecker = groundChecker;
        player.m_Follower = follower.transform;
        // This mask has only bit 0 set, so it matches the ground and the repair spot on layer 0
        // but not the player (10), the pieces (12) or the water (14).
        player.m_GroundLayers = 1;
        // The box is centred half a unit down with a height of 1, so its top face lies at y = 0.
        Box<Collider>("ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), 0);

        House house = Add<House>("house", new Vector3(0, 0, 20));
        house.m_HouseMarker = Add<MeshRenderer>("marker").gameObject;
        // Piece i sits at x = xs[i] with size sizes[i]; for example, the third is a 4 by 2 by 1
        // box centred at (-4, 0.5, 20).
        float[] xs = { 3, 7, -4, -10 };
        Vector3[] sizes = { new Vector3(1, 1, 1), new Vector3(3, 1, 1), new Vector3(4, 2, 1), new Vector3(6, 2, 1) };
        for (int i = 0; i < xs.Length; i++)
        {
            MeshCollider collider = Box<MeshCollider>("piece", new Vector3(xs[i], 0.5f, 20), sizes[i], 12);
            // The parent setter keeps the world position, so each piece's local position becomes
            // (xs[i], 0.5, 0) under the house at z = 20.
            collider.transform.parent = house.transform;
            collider.gameObject.AddComponent<Rigidbody>();
            collider.gameObject.AddComponent<MeshRenderer>().bounds.size = sizes[i];
            collider.gameObject.AddComponent<Piece>();
        }
        // This runs inside the load, before any Awake, once all four pieces are children of the
        // house.
        house.GrabAllPieces();

        // The trigger spans z = 13 to 17, between the player's start and the house; Engine's
        // contact pass sends OnTriggerEnter and OnTriggerExit to the behaviours on both objects.
        Collider repairSpot = Box<Collider>("repair spot", new Vector3(0, 0, 15), new Vector3(4, 2, 4), 0);
        repairSpot.isTrigger = true;
        repairSpot.gameObject.AddComponent<ActionTrigger>().actionType = ActionTrigger.ActionType.Repair;
        Box<Collider>("water", new Vector3(20, 0, 20), new Vector3(4, 2, 4), 14);

        MainManager manager = Add<MainManager>("manager");
        manager.interactionText = Add<TextMeshProUGUI>("interaction");
        // The prompt starts hidden, and the host prints it only while this object is active.
        manager.interactionText.gameObject.SetActive(false);
        manager.collectText = Add<TextMeshProUGUI>("collect");
        manager.timerText = Add<TextMeshProUGUI>("timer");
        manager.staminaBar = Add<Image>("stamina");
        manager.regularStaminaColour = new Color(0, 1, 0);
        manager.exhaustedStaminaColour = new Color(1, 0, 0);
        manager.mainHouse = house;
        manager.finishContainer = new GameObject("finish");
        manager.finishName = Add<TMP_InputField>("name", parent: manager.finishContainer);
        manager.finishRankText = Add<TextMeshProUGUI>("rank", parent: manager.finishContainer);
        manager.finishScoreText = Add<TextMeshProUGUI>("score", parent: manager.finishContainer);
        // Only the container is deactivated; the host checks the container's activeSelf both to
        // print the finish line and to accept submit.
        manager.finishContainer.SetActive(false);
        manager.rankingText = Add<TextMeshProUGUI>("ranking");
        manager.spawnLocation = new GameObject("spawn").transform;
        manager.titleTimeline = Add<PlayableDirector>("title");
        // Each duration is how many seconds Play runs before the stopped event fires.
        manager.titleTimeline.duration = 5;
        manager.startTimeline = Add<PlayableDirector>("start");
        manager.startTimeline.duration = 2;
        // The house is exploded first and the game is started after it.
        manager.startTimeline.stopped += director =>
        {
            manager.ExplodeHouse();
            manager.StartGame();
        };
        manager.endingTimeline = Add<PlayableDirector>("ending");
        manager.endingTimeline.duration = 2;
        manager.endingTimeline.stopped += director => manager.ShowFinish();
    }

    /// <summary>
    /// The position is set before the parent, and the parent setter keeps the world position, so
    /// position is always a world position; a null parent leaves the object at the root.
    /// </summary>
    static T Add<T>(string name, Vector3 position = default, GameObject parent = null) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.parent = parent?.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Size is the box the collider fills, centred on its object; the layer is what CheckSphere
    /// masks test and IgnoreLayerCollision compares.
    /// </summary>
    static T Box<T>(string name, Vector3 position, Vector3 size, int layer) where T : Collider, new()
    {
        T collider = Add<T>(name, position);
        collider.gameObject.layer = layer;
        collider.size = size;
        return collider;
    }
}
