using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Splines;
using UnityStandIn;
using Xunit;

public class EnvironmentTests
{
    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static Transform Child(Transform parent, Vector3 localPosition)
    {
        var child = new GameObject("Child").transform;
        child.SetParent(parent, false);
        child.localPosition = localPosition;
        return child;
    }

    static UnityEvent Event(UnityAction call)
    {
        var e = new UnityEvent();
        e.AddListener(call);
        return e;
    }

    static List<string> Logs(System.Action run)
    {
        var logs = new List<string>();
        Application.LogCallback log = (message, _, _) => logs.Add(message);
        Application.logMessageReceived += log;
        run();
        Application.logMessageReceived -= log;
        return logs;
    }

    // Bones of share 0.5 (near) and 1 (far); a body dropped on the near one.
    static (WaterLeave leave, GameObject body) Leaf(string tag)
    {
        Host.Clear();
        var leave = Box("Leaf", Vector3.zero, new Vector3(2, 0.2f, 2)).AddComponent<WaterLeave>();
        leave.bones = new List<Transform> { Child(leave.transform, Vector3.right * 0.4f), Child(leave.transform, -Vector3.right * 0.8f) };
        var body = Box("Player", new Vector3(0.4f, 0.36f, 0), Vector3.one * 0.5f);
        body.tag = tag;
        body.AddComponent<Rigidbody>();
        return (leave, body);
    }

    [Fact]
    public void LeafSinksAndTiltsUnderThePlayer()
    {
        var (leave, player) = Leaf("Player");
        World.Run(2);
        Assert.Equal(-0.15f, leave.bones[0].localPosition.y, 3);
        Assert.Equal(0f, leave.bones[1].localPosition.y, 3);
        Assert.Equal(0.22f, leave.transform.up.x, 2);
        player.transform.position = new Vector3(5, 0, 0);
        World.Run(2);
        Assert.Equal(0f, leave.bones[0].localPosition.y, 3);
        Assert.True(leave.transform.rotation == Quaternion.identity);
    }

    [Fact]
    public void CurlsSwingBehindAMovingHeadAndSettle()
    {
        Host.Clear();
        Random.InitState(1);
        var head = new GameObject("Head");
        var hair = head.AddComponent<HairPhysic>();
        hair.elasticity2 = 40;
        var tip = Child(Child(head.transform, new Vector3(0, -0.1f, 0)), new Vector3(0, -0.2f, 0));
        var curl = head.AddComponent<Curl>();
        curl.chain = new List<Transform> { tip.parent, tip };
        hair.curles.Add(curl);
        var body = head.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.linearVelocity = Vector3.right * 3;
        World.Run(1);
        Assert.True(tip.position.x < head.transform.position.x - 0.01f);
        body.linearVelocity = Vector3.zero;
        World.Run(15);
        Assert.Equal(head.transform.position.x, tip.position.x, 3);
    }

    [Fact]
    public void RagdollIsSetUpSwitchedAndRemoved()
    {
        Host.Clear();
        var root = Box("Body", Vector3.zero, Vector3.one);
        var main = root.AddComponent<Rigidbody>();
        var ragdoll = root.AddComponent<RagdollController>();
        ragdoll.animator = root.AddComponent<Animator>();
        ragdoll.ragdollLayer = 9;
        var bones = new List<Rigidbody>();
        foreach (var y in new[] { 1f, 1.6f })
        {
            var bone = Child(root.transform, Vector3.up * y).gameObject;
            bone.AddComponent<BoxCollider>();
            bone.AddComponent<Joint>();
            bones.Add(ragdoll.headRB = bone.AddComponent<Rigidbody>());
        }
        Child(root.transform, Vector3.up * 2).gameObject.AddComponent<Rigidbody>();
        ragdoll.AutoSetup();
        ragdoll.DeactivateRagdoll();
        Assert.True(ragdoll.animator.enabled && ragdoll.mainCollider.enabled);
        Assert.All(bones, b => Assert.True(b.isKinematic && !b.GetComponent<Collider>().enabled));
        ragdoll.ActivateRagdoll(true);
        Assert.False(ragdoll.animator.enabled || ragdoll.mainCollider.enabled || !main.isKinematic);
        Assert.All(bones, b => Assert.True(!b.isKinematic && b.GetComponent<Collider>().enabled && b.gameObject.layer == 9));
        Assert.NotEqual(Vector3.zero, ragdoll.headRB.linearVelocity);
        ragdoll.DeactivateRagdoll();
        Assert.False(main.isKinematic);
        ragdoll.RemoveRagdoll();
        Assert.Empty(root.GetComponentsInChildren<Joint>());
        Assert.Equal(new[] { ragdoll.mainCollider }, root.GetComponentsInChildren<Collider>());
        Assert.Equal(new[] { main }, root.GetComponentsInChildren<Rigidbody>());
    }

    static ScaleUpAnimationControl Panel()
    {
        Host.Clear();
        var scale = new GameObject("Panel").AddComponent<ScaleUpAnimationControl>();
        scale.ScaleDownFast();
        return scale;
    }

    [Fact]
    public void ScalesUpAndDownTurningOnAndOff()
    {
        var scale = Panel();
        Host.Set(scale, "speed", 2f);
        scale.gameObject.SetActive(false);
        scale.ScaleUp(scale);
        World.Run(1);
        Assert.True(scale.ScaleUpReady());
        scale.ScaleDown(scale);
        World.Run(1);
        Assert.True(scale.ScaleDownReady());
        Assert.False(scale.gameObject.activeSelf);
    }

    [Fact]
    public void ButterflyFliesATrackAndTurnsOff()
    {
        Host.Clear();
        Random.InitState(3);
        var fly = new GameObject("Butterfly").AddComponent<Butterfly>();
        fly.animator = fly.gameObject.AddComponent<Animator>();
        fly.speed = 10;
        foreach (var x in new[] { -20f, 20f })
        {
            var track = new GameObject("Track").AddComponent<SplineContainer>();
            track.transform.position = new Vector3(x, 1, 0);
            foreach (var z in new[] { 2f, 6f, 10f })
                track.Spline.Add(new BezierKnot(new Vector3(0, z / 2, z)));
            fly.tracks.Add(track);
        }
        World.Run(0.02f);
        Assert.InRange(fly.animator.GetFloat("speed_multiplier"), 0.8f, 1.25f);
        fly.Fly();
        Assert.True(fly.animator.GetBool("move"));
        World.Run(6);
        Assert.False(fly.gameObject.activeSelf);
        var end = fly.track.transform.position + (Vector3)fly.track.Spline[2].Position;
        Assert.InRange(Vector3.Distance(fly.transform.position, end), 0, 2.2f);
    }

    [Fact]
    public void RotatesAndTheFollowerKeepsTheTarget()
    {
        Host.Clear();
        var fan = new GameObject("Fan").AddComponent<AutoRotation>();
        fan.transform.position = Vector3.right * 2;
        fan.speed = 90;
        fan.axis = Vector3.up;
        var target = Child(fan.transform, Vector3.forward);
        var follower = new GameObject("Rig").transform;
        var controller = new GameObject("Camera").AddComponent<CameraController>();
        Host.Set(controller, "target", target);
        Host.Set(controller, "follower", follower);
        World.Run(1);
        Assert.True(Vector3.Distance(Vector3.right * 3, target.position) < 1e-4f);
        Assert.Equal(target.position, follower.position);
    }

    [Fact]
    public void ASignalRunsItsSlotsOnly()
    {
        Host.Clear();
        new GameObject("Events").AddComponent<EventsManager>();
        EventSignal open = ScriptableObject.CreateInstance<EventSignal>(), close = ScriptableObject.CreateInstance<EventSignal>();
        var runs = new List<string>();
        UnityAction once = null;
        EventsManager.Instance.Add_SLOT(open, once = () => { runs.Add("once"); EventsManager.Instance.Remove_SLOT(open, once); });
        foreach (var (signal, slot) in new[] { (open, "door"), (open, "light"), (close, "close") })
            EventsManager.Instance.Add_SLOT(signal, () => runs.Add(slot));
        EventsManager.Instance.Send_SIGNAL(open);
        Assert.Equal(new[] { "once", "door", "light" }, runs);
    }

    [Fact]
    public void AnimationEventAndTriggerRunTheirEvents()
    {
        Host.Clear();
        var runs = new List<string>();
        var listener = new GameObject("Model").AddComponent<AnimationEventsListener>();
        foreach (var key in new[] { "step", "jump" })
            listener.events.Add(new String_Event { key = key, actions = Event(() => runs.Add(key)) });
        listener.gameObject.SendMessage("OnAnimationEvent", "step");
        Assert.Equal(new[] { "step" }, runs);
        var zone = Box("Zone", Vector3.zero, Vector3.one);
        zone.GetComponent<BoxCollider>().isTrigger = true;
        var trigger = zone.AddComponent<SimplePlayerTrigger>();
        trigger.triggerEnterEvent = Event(() => runs.Add("enter"));
        trigger.triggerExitEvent = Event(() => runs.Add("exit"));
        var body = Box("Player", -Vector3.forward * 2, Vector3.one * 0.5f).AddComponent<Rigidbody>();
        body.useGravity = false;
        body.linearVelocity = Vector3.forward * 4;
        World.Run(0.5f);
        Assert.Equal(new[] { "step", "enter" }, runs);
        World.Run(0.5f);
        Assert.Equal(new[] { "step", "enter", "exit" }, runs);
    }

    static AnimationCurvesTool CurvesTool()
    {
        Host.Clear();
        return new GameObject("Curves").AddComponent<AnimationCurvesTool>();
    }

    [Fact]
    public void CurvesToolReadsLogsAndSaves()
    {
        var tool = CurvesTool();
        var clip = new AnimationClip();
        clip.SetCurve("", typeof(Animator), "RootT.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 2)));
        clip.SetCurve("Hips", typeof(Transform), "localPosition.x", new AnimationCurve());
        Host.Set(tool, "clip", clip);
        Host.Set(tool, "property", "RootT.y");
        tool.GetCurve();
        tool.SaveCurrentData();
        Assert.Equal(new[] { " RootT.y", "Hips localPosition.x" }, Logs(tool.ShowProperty));
        var data = Assert.Single(tool.saved);
        Assert.True(data.clip == clip && data.property == "RootT.y" && data.curve.Evaluate(0.5f) == 1);
        data.id = "climb_y";
        Assert.Same(data, tool.GetDataByID("climb_y"));
    }

    [Fact]
    public void AKeyDownLogsTheSelectedObject()
    {
        Host.Clear();
        var events = new GameObject("EventSystem").AddComponent<EventSystem>();
        events.currentSelectedGameObject = new GameObject("PlayButton");
        new GameObject("Debug").AddComponent<CheckCurrentSelectedGO>();
        Host.PressAnyKey();
        Assert.Equal(new[] { "test : PlayButton (UnityEngine.GameObject)" }, Logs(() => World.Run(0.06f)));
    }

    [Fact]
    public void TheLeafIgnoresABodyNotTaggedPlayer()
    {
        var (leave, _) = Leaf("Untagged");
        World.Run(1);
        Assert.Equal(0f, leave.bones[0].localPosition.y, 3);
        Assert.True(leave.transform.rotation == Quaternion.identity);
    }

    [Fact]
    public void ScaleDownStopsARunningScaleUp()
    {
        var scale = Panel();
        scale.ScaleUp(scale);
        World.Run(0.6f);
        float reached = scale.transform.localScale.x;
        scale.ScaleDown(scale);
        World.Run(0.2f);
        Assert.True(scale.transform.localScale.x < reached - 0.1f);
    }

    [Fact]
    public void SlotsAddedOnceAndRemovedAndASecondManagerGoes()
    {
        Host.Clear();
        var manager = new GameObject("Events").AddComponent<EventsManager>();
        var second = new GameObject("Events").AddComponent<EventsManager>();
        World.Run(0.02f);
        Assert.True(second == null);
        Assert.Same(manager, EventsManager.Instance);
        var signal = ScriptableObject.CreateInstance<EventSignal>();
        int runs = 0;
        UnityAction slot = () => runs++;
        manager.Add_SLOT(signal, slot);
        manager.Add_SLOT(signal, slot);
        manager.Send_SIGNAL(signal);
        Assert.Equal(1, runs);
        manager.Remove_SLOT(signal, slot);
        manager.Send_SIGNAL(signal);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void SaveInListRefusesAMissingClip()
    {
        var tool = CurvesTool();
        Host.Set(tool, "curve", new AnimationCurve());
        Assert.Equal(new[] { "No animation clip selected." }, Logs(tool.SaveCurrentData));
        Assert.Empty(tool.saved);
    }
}
