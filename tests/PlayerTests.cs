using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

// The player's jobs on the example's level (see README): plateau at y 0, wall ahead (+Z), checkpoint and a deadly
// drop to the left (-X), a pond to the right (+X) with its shore from x 14.
public class PlayerTests
{
    Player player;
    Animator animator;

    public PlayerTests()
    {
        CheckPoint.registeredPoints.Clear();
        CheckPoint.lastCheckPoint = null;
        Player.CurrentInputType = InputType.Player;
        Level.Register();
        foreach (var name in new[] { "Move", "Jump", "Sprint" }) Action(name).SetValue(null);
        Host.OpenScene("Level");
        World.Run(0.2f);
        Reset();
    }

    void Reset()
    {
        player = Player.Instance;
        animator = player.GetComponent<Animator>();
    }

    static InputAction Action(string name) => InputSystem.actions.FindAction(name);
    static void Move(float x, float y) => Action("Move").SetValue(new Vector2(x, y));

    static List<string> Playing()
    {
        var names = new List<string>();
        foreach (var template in AudioManager2.main.audioSet[0].pool)
            if (template.IsPlaying) names.Add(template.audioSource.clip.name);
        return names;
    }

    void ClimbWall()
    {
        Move(0, 1);
        World.Run(7.5f);
        player.transform.position += new Vector3(0, 1, 0.8f);
        World.Run(0.1f);
    }

    [Fact]
    public void WalksAndRunsTowardsTheCameraRelativeDirection()
    {
        Move(1, 0);
        World.Run(1);
        Assert.Equal(1, animator.GetFloat("idle_blend"));
        Assert.Equal(1f, player.transform.position.x, 1);
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.right) < 1);
        Action("Sprint").Press();
        World.Run(1);
        Assert.Equal(2, animator.GetFloat("idle_blend"));
        Assert.Equal(3f, player.transform.position.x, 1);
        Assert.Equal(0.95f, player.Stamina, 2);
        Move(0, 0);
        World.Run(0.1f);
        Assert.Equal(0, animator.GetFloat("idle_blend"));
    }

    [Fact]
    public void SprintIsRefusedOnceStaminaIsSpentUntilTheCooldownPasses()
    {
        Host.Set(player, "stamina", 0.01f);
        Move(1, 0);
        Action("Sprint").Press();
        World.Run(1);
        Assert.Equal(1, animator.GetFloat("idle_blend"));
        World.Run(3);
        Assert.Equal(2, animator.GetFloat("idle_blend"));
    }

    [Fact]
    public void JumpsLeavesTheGroundAndLands()
    {
        Action("Jump").Press();
        World.Run(0.3f);
        Assert.True(animator.GetBool("jump"));
        Assert.False(player.Grounded);
        Assert.True(player.transform.position.y > 1);
        Assert.Equal(0.978f, player.Stamina, 3);
        World.Run(1.2f);
        Assert.True(player.Grounded);
        Assert.True(animator.GetBool("grounded"));
        Assert.Equal(0, player.transform.position.y, 2);
        Assert.Contains("step-1", Playing());
    }

    [Fact]
    public void GroundSteeperThanWalkableAngleStopsTheWalk()
    {
        player.transform.position = new Vector3(0, 20, 0);
        player.GetComponent<Rigidbody>().isKinematic = true;
        var slope = Quaternion.Euler(75, 0, 0);
        Level.Box("Slope", new Vector3(0, 20, 0) - slope * Vector3.up * 0.21f, new Vector3(10, 0.1f, 0.6f), Level.WalkableLayer, slope);
        Move(1, 0);
        World.Run(0.5f);
        Assert.True(player.slide);
        Assert.Equal(0, player.transform.position.x);
        Host.Set(player, "walkableAngle", 80);
        World.Run(0.5f);
        Assert.True(player.transform.position.x > 0.4f);
    }

    [Fact]
    public void AFallOfMoreThan3_5MetresKillsAndTheSceneRespawnsThePlayerAtTheCheckpoint()
    {
        var dead = player;
        Move(-1, 0);
        World.Run(10.5f);
        Move(0, 0);
        World.Run(1.5f);
        Assert.False(dead.IsLife);
        Assert.False(animator.enabled);
        Assert.False(dead.GetComponent<RagdollController>().bonesRB[0].isKinematic);
        World.Run(3);
        Reset();
        Assert.NotEqual(dead, player);
        Assert.True(player.IsLife);
        Assert.Equal(0, Vector3.Distance(new Vector3(-6, 0, 0), player.transform.position), 2);
        Assert.False(Level.checkPoint.activeSelf);
    }

    [Fact]
    public void AFallOfLessThan3_5MetresIsSurvived()
    {
        player.transform.position = new Vector3(0, 4.5f, 0);
        World.Run(2);
        Assert.True(player.IsLife);
        Assert.True(player.Grounded);
    }

    [Fact]
    public void OnlyAPlayerEnteringACheckpointRecordsIt()
    {
        var checkPoint = Level.checkPoint;
        var other = Level.Box("Crate", new Vector3(-6, 0.5f, 2), Vector3.one * 0.5f, 0);
        other.AddComponent<Rigidbody>();
        World.Run(0.1f);
        Assert.Null(CheckPoint.lastCheckPoint);
        Assert.True(checkPoint.activeSelf);
        player.transform.position = new Vector3(-6, 0, 0);
        World.Run(0.1f);
        Assert.Equal(new Vector3(-6, 0, 0), CheckPoint.lastCheckPoint.position);
        Assert.False(checkPoint.activeSelf);
        Assert.Contains("CheckPoint", CheckPoint.registeredPoints);
    }

    [Fact]
    public void SwimsAndLeavesTheWaterOntoTheShore()
    {
        Move(1, 0);
        World.Run(12);
        Assert.True(player.swimming);
        Assert.Equal(5, animator.GetFloat("idle_blend"));
        Assert.Contains(AudioManager2.main.audioSet[0].pool, t => t.audioSource.clip.name == "water-jump");
        Move(0, 0);
        World.Run(0.1f);
        Assert.Equal(4, animator.GetFloat("idle_blend"));
        Assert.True(player.Stamina < 1);
        Move(1, 0);
        World.Run(3);
        Assert.False(player.swimming);
        Assert.True(animator.GetBool("climb_up"));
        Assert.Null(player.GetComponent<Rigidbody>());
        player.transform.position = new Vector3(14.5f, -7.9f, 0);
        player.gameObject.SendMessage("FinishSpecialAnimation");
        World.Run(0.5f);
        Assert.NotNull(player.GetComponent<Rigidbody>());
        Assert.True(player.transform.position.x > 14.6f);
        Assert.Equal(-7.9f, player.transform.position.y, 2);
    }

    [Fact]
    public void RunningOutOfStaminaInWaterDrowns()
    {
        Host.Set(player, "maxTimeInWaterSec", 1);
        player.transform.position = new Vector3(12, -9, 0);
        World.Run(1.5f);
        Assert.False(player.IsLife);
    }

    [Fact]
    public void ClimbsTheWallAndOnTopOfIt()
    {
        ClimbWall();
        Assert.True(animator.GetBool("climb"));
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.forward) < 1);
        Assert.Equal(1, animator.GetFloat("climb_speed"));
        Assert.Equal(2, animator.GetFloat("climb_idle_blend"));
        Move(1, 1);
        World.Run(0.1f);
        Assert.Equal(2.71f, animator.GetFloat("climb_idle_blend"), 2);
        Move(0, 1);
        for (int i = 0; i < 16 && !animator.GetBool("climb_on_top"); i++)
        {
            player.transform.position += Vector3.up * 0.1f;
            World.Run(0.1f);
        }
        Assert.True(animator.GetBool("climb_on_top"));
        Assert.False(animator.GetBool("climb"));
        player.transform.position = new Vector3(0, 3, 8.7f);
        player.gameObject.SendMessage("FinishSpecialAnimation");
        Move(0, 0);
        World.Run(0.5f);
        Assert.Equal(3, player.transform.position.y, 2);
        Move(0, -1);
        World.Run(1.5f);
        Assert.True(animator.GetBool("climb_down"));
        player.transform.position = new Vector3(0, 1.8f, 8.3f);
        player.gameObject.SendMessage("FinishSpecialAnimation");
        World.Run(0.1f);
        Assert.True(animator.GetBool("climb"));
        Assert.False(animator.GetBool("climb_down"));
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.forward) < 1);
        Host.Set(player, "stamina", 0f);
        World.Run(0.1f);
        Assert.False(animator.GetBool("climb"));
    }

    [Fact]
    public void AnObstacleStopsTheClimbAndJumpLetsGo()
    {
        ClimbWall();
        Level.Box("Obstacle", new Vector3(0, 2.5f, 8.45f), new Vector3(1, 0.8f, 0.1f), Level.ObstacleLayer);
        World.Run(0.1f);
        Assert.Equal(0, animator.GetFloat("climb_speed"));
        Action("Jump").Press();
        World.Run(0.1f);
        Assert.False(animator.GetBool("climb"));
        Assert.True(animator.GetBool("free_fall"));
    }

    [Fact]
    public void AnimationEventsPlayTheirSoundsAtThePlayer()
    {
        player.transform.position = new Vector3(2, 0, 1);
        foreach (var e in new[] { "StepSound", "SwimmingSound", "ClimbSound" }) player.gameObject.SendMessage(e);
        Assert.Equal(new[] { "step-1", "swim-1", "climb-1" }, Playing());
        Assert.All(AudioManager2.main.audioSet[0].pool, t => Assert.Equal(new Vector3(2, 0, 1), t.transform.position));
    }

    [Fact]
    public void CameraSettingsSetTheOrbitGains()
    {
        player.SetupCameraSettings(0.5f);
        var controllers = player.cameraInput.Controllers;
        Assert.Equal(62.5f, controllers[0].Input.Gain);
        Assert.Equal(-31.25f, controllers[1].Input.Gain);
        Assert.Equal(1, controllers[2].Input.Gain);
    }

    [Fact]
    public void TheUiInputModeStopsThePlayer()
    {
        Move(1, 0);
        Player.CurrentInputType = InputType.UI;
        World.Run(0.5f);
        Assert.Equal("UI", player.GetComponent<PlayerInput>().currentActionMap.name);
        Assert.Equal(0, player.transform.position.x);
        Player.CurrentInputType = InputType.Player;
        World.Run(0.5f);
        Assert.True(player.transform.position.x > 0.4f);
    }
}
