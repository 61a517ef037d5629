using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the engine stand-in's frames for the tests.
static class World
{
    public const float FrameTime = 0.02f;

    public static void Run(float seconds)
    {
        // The margin stops float drift from adding a frame. Run(0.1f) runs 5 frames.
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime) Host.Frame(FrameTime);
    }
}
