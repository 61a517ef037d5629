// The example's scene, built as a scene file would: the host's part, not the game's.
// A plateau at y 0 with a climbable wall ahead (+Z), a checkpoint and a deadly drop to the left (-X),
// a pond to the right (+X) with a shore and a water leaf beyond it. All below waterLevelY counts as water.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;

public static class Level
{
    /// <summary>
    /// Layer numbers given to the boxes and the player; Walkable and Climb are also shifted into
    /// the bit masks handed to Player in BuildPlayer.
    /// </summary>
    public const int PlayerLayer = 3, WalkableLayer = 6, ClimbLayer = 7, ObstacleLayer = 8, RagdollLayer = 9;
    /// <summary>
    /// Both values go to Player. The shore's top, at -8.9 + 1 = -7.9, sits just above WaterLevelY,
    /// while the pond floor's top, at -12 + 1 = -11, lies 3 below it.
    /// </summary>
    public const float WaterLevelY = -8, SwimLevelY = -8.8f;
    /// <summary>
    /// Build sets this to the checkpoint it creates, so a second Build replaces the reference.
    /// </summary>
    public static GameObject checkPoint;
    /// <summary>
    /// Names of the silent clips made in BuildAudio; only "water-jump" is marked to collapse.
    /// </summary>
    public static readonly string[] Sounds = { "step-1", "step-water-1", "swim-1", "climb-1", "water-jump", "click" };

    /// <summary>
    /// Must run before the scene is opened, because BuildPlayer hands InputSystem.actions to the
    /// PlayerInput. The actions file is read from beside the executable, and a missing file throws.
    /// </summary>
    public static void Register()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions");
        InputSystem.actions = InputActionAsset.FromJson(File.ReadAllText(path));
        Host.RegisterScene("Level", Build);
    }

    /// <summary>
    /// Makes a named object with a box collider on the given layer. The size is the full width,
    /// height and depth around center, so a box at y -1 with height 2 spans y -2 to 0.
    /// </summary>
    public static GameObject Box(string name, Vector3 center, Vector3 size, int layer, Quaternion rotation = default)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = center;
        go.transform.rotation = rotation == default ? Quaternion.identity : rotation;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    public static void Build()
    {
        // Plateau top at y 0, with x and z each running from -10 to 10; the wall stands at its far
        // edge.
        Box("Plateau", new Vector3(0, -1, 0), new Vector3(20, 2, 20), WalkableLayer);
        Box("Wall", new Vector3(0, 1.5f, 9), new Vector3(4, 3, 1), ClimbLayer);
        Box("WallTop", new Vector3(0, 3, 9.6f), new Vector3(4, 0.2f, 1.4f), ClimbLayer, Quaternion.Euler(-10, 0, 0));
        // Ledge top at y -6, from x -20 to -10: six below the plateau and off its left side.
        Box("Ledge", new Vector3(-15, -7, 0), new Vector3(10, 2, 20), WalkableLayer);
        // Pond floor from x 10 to 14 with its top at -11, leaving water between there and -8.
        Box("PondFloor", new Vector3(12, -12, 0), new Vector3(4, 2, 20), WalkableLayer);
        Box("Shore", new Vector3(19, -8.9f, 0), new Vector3(10, 2, 20), WalkableLayer);

        // The trigger sits one unit up, so it spans y 0 to 2 above the plateau at x -6 and z -10
        // to 10, the plateau's full depth.
        checkPoint = new GameObject("CheckPoint") { layer = 2 };
        checkPoint.transform.position = new Vector3(-6, 0, 0);
        var trigger = checkPoint.AddComponent<BoxCollider>();
        trigger.center = new Vector3(0, 1, 0);
        trigger.size = new Vector3(1, 2, 20);
        trigger.isTrigger = true;
        checkPoint.AddComponent<CheckPoint>();

        // Leaf from x 24 to 26, just past the shore's far end at 24, with its top at -7.9.
        var leaf = Box("WaterLeave", new Vector3(25, -8, 0), new Vector3(2, 0.2f, 2), WalkableLayer);
        var leave = leaf.AddComponent<WaterLeave>();
        leave.bones = new List<Transform>();
        // Four bones at the leaf's corners: even i takes x -0.8 and odd i takes 0.8, while i below
        // 2 takes z -0.8, so i = 3 sits at (0.8, 0, 0.8).
        for (int i = 0; i < 4; i++)
        {
            var bone = new GameObject("LeafBone" + i).transform;
            bone.SetParent(leaf.transform);
            bone.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0, i < 2 ? -0.8f : 0.8f);
            leave.bones.Add(bone);
        }

        // Made before the player, because BuildPlayer receives this camera's axis controller.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 2, -5);
        camera.AddComponent<Camera>();
        var axes = camera.AddComponent<CinemachineInputAxisController>();
        // One controller for each look axis, identified only by its name.
        foreach (var axis in new[] { "Look Orbit X", "Look Orbit Y", "Orbit Scale" })
            axes.Controllers.Add(new CinemachineInputAxisController.Controller { Name = axis });

        BuildAudio();
        BuildPlayer(axes);
    }

    static void BuildAudio()
    {
        var template = new GameObject("AudioTemplate");
        var audioTemplate = template.AddComponent<AudioTemplate>();
        audioTemplate.audioSource = template.AddComponent<AudioSource>();
        // The template object serves as audioTemplatePrefab for the single World list.
        var list = new AudioList { name = "World", type = AudioType.World, audioTemplatePrefab = audioTemplate };
        foreach (var id in Sounds)
            list.audioList.Add(new AudioData { clip = AudioClip.Create(id, 22050, 1, 44100, false), collapse = id == "water-jump", collapseTime = 1 });
        var manager = new GameObject("AudioManager2").AddComponent<AudioManager2>();
        manager.audioSet.Add(list);
    }

    static void BuildPlayer(CinemachineInputAxisController cameraInput)
    {
        // The collider reaches from the feet, at the object's origin, to 1.8 above them: centre
        // 0.9, height 1.8.
        var go = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        var body = go.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 0.9f, 0);
        body.size = new Vector3(0.2f, 1.8f, 0.2f);
        var rb = go.AddComponent<Rigidbody>();
        // Physics may move the body but not turn it.
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        var animator = go.AddComponent<Animator>();
        var input = go.AddComponent<PlayerInput>();
        input.actions = InputSystem.actions;

        var ragdoll = go.AddComponent<RagdollController>();
        ragdoll.animator = animator;
        ragdoll.ragdollLayer = RagdollLayer;
        ragdoll.mainRB = rb;
        ragdoll.mainCollider = body;
        var bones = new List<Rigidbody>();
        var boneColliders = new List<Collider>();
        // Order matters, because bones[1] is taken as the head below.
        foreach (var (name, y) in new[] { ("Hips", 0.9f), ("Head", 1.6f) })
        {
            var bone = Child(go.transform, name, new Vector3(0, y, 0));
            var boneCollider = bone.gameObject.AddComponent<BoxCollider>();
            boneCollider.size = Vector3.one * 0.3f;
            // Bone colliders start disabled and bone bodies kinematic, so at start they neither
            // collide nor fall on their own.
            boneCollider.enabled = false;
            var boneBody = bone.gameObject.AddComponent<Rigidbody>();
            boneBody.isKinematic = true;
            bones.Add(boneBody);
            boneColliders.Add(boneCollider);
        }
        ragdoll.bonesRB = bones.ToArray();
        ragdoll.bonesColliders = boneColliders.ToArray();
        ragdoll.headRB = bones[1];

        var hair = bones[1].gameObject.AddComponent<HairPhysic>();
        var curl = bones[1].gameObject.AddComponent<Curl>();
        // A two-link strand behind the head: Curl0 sits 0.1 up and 0.1 back, and Curl1 a further
        // 0.1 back.
        var strand = Child(bones[1].transform, "Curl0", new Vector3(0, 0.1f, -0.1f));
        curl.chain = new List<Transform> { strand, Child(strand, "Curl1", new Vector3(0, 0, -0.1f)) };
        hair.curles.Add(curl);

        var curves = go.AddComponent<AnimationCurvesTool>();
        foreach (var id in new[] { "climb_x", "climb_y" })
        {
            var clip = new AnimationClip { name = id };
            // Each id gets its own empty clip and the same straight curve for RootT.y, rising from
            // 0 at time 0 to 1 at time 1.
            curves.saved.Add(new AnimationCurveData { id = id, clip = clip, property = "RootT.y", curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) });
        }

        var player = go.AddComponent<Player>();
        var climbDown = Child(go.transform, "ClimbDownCastPoint", new Vector3(0, -0.3f, 0.5f));
        // Placed 0.3 below the origin and 0.5 ahead of it, then turned 180 degrees about Y to face
        // back toward the player.
        climbDown.localRotation = Quaternion.Euler(0, 180, 0);
        // Field names are plain strings, so the compiler does not check them against Player; each
        // must be spelled as Player spells it.
        Host.Set(player, "animator", animator);
        Host.Set(player, "radollController", ragdoll);
        Host.Set(player, "animationCurves", curves);
        // Walkable (bit 6, value 64) plus Climb (bit 7, value 128) gives mask 192, which covers
        // both layers.
        Host.Set(player, "walkableLayers", (LayerMask)((1 << WalkableLayer) | (1 << ClimbLayer)));
        Host.Set(player, "climbUpCastPoint", Child(go.transform, "ClimbUpCastPoint", new Vector3(0, 1.5f, 0.1f)));
        Host.Set(player, "climbDownCastPoint", climbDown);
        // Climb alone gives 128; Obstacle gives 1 << 8 = 256, a layer that no box here uses.
        Host.Set(player, "climbingLayers", (LayerMask)(1 << ClimbLayer));
        Host.Set(player, "climbingObstacleLayers", (LayerMask)(1 << ObstacleLayer));
        Host.Set(player, "waterLevelY", WaterLevelY);
        Host.Set(player, "swimLevelY", SwimLevelY);
        Host.Set(player, "input", input);
        Host.Set(player, "rb", rb);
        Host.Set(player, "rotationSpeed", 720);
        player.cameraInput = cameraInput;
        player.cameraInputMultiplierMinMax = new Vector2(0.5f, 2);
    }

    /// <summary>
    /// Parents with worldPositionStays false, then sets the local offset, so the child's position
    /// is always relative to its parent.
    /// </summary>
    static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }
}
