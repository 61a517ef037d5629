using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

public class PlayerTests
{
    static Player Open()
    {
        CheckPoint.registeredPoints.Clear();
        CheckPoint.lastCheckPoint = null;
        Level.Register();
        Host.OpenScene("Level");
        World.Run(0.2f);
        return Player.Instance;
    }

    static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    [Fact]
    public void WalksAndRunsTowardsTheCameraRelativeDirection()
    {
        var player = Open();
        Action("Move").SetValue(new Vector2(1, 0));
        World.Run(1);
        var animator = player.GetComponent<Animator>();
        Assert.Equal(1, animator.GetFloat("idle_blend"));
        Assert.Equal(1f, player.transform.position.x, 1);
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.right) < 1);
        Action("Sprint").Press();
        World.Run(1);
        Action("Sprint").Release();
        Action("Move").SetValue(Vector2.zero);
        Assert.Equal(3f, player.transform.position.x, 1);
        Assert.Equal(0.95f, player.Stamina, 2);
        World.Run(0.1f);
        Assert.Equal(0, animator.GetFloat("idle_blend"));
    }
}
