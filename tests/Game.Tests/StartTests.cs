/*
 * Drives Unity-style objects through UnityHost, reset at the start of each test, to check that a
 * Singleton outlives a scene load and removes a second copy, and that SerialJobManager runs queued
 * jobs one after another. Parallel test runs are turned off for the assembly because these tests
 * share that static state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    class Keeper : Singleton<Keeper> { }

    [Fact]
    public void SingletonKeepsOneInstanceAcrossSceneLoad()
    {
        UnityHost.Reset();
        UnityHost.RegisterScene("A", () => new GameObject("scene object"));
        var first = Keeper.instance;
        UnityEngine.SceneManagement.SceneManager.LoadScene("A");
        UnityHost.Run(0.1f);
        // Compared with != because a UnityEngine.Object's == reports a destroyed object as null,
        // which Assert.NotNull would not see.
        Assert.True(first != null);
        Assert.Same(first, Keeper.instance);
        var second = new GameObject("copy").AddComponent<Keeper>();
        UnityHost.Frame();
        // One frame later the extra component has been destroyed, so it compares equal to null.
        Assert.True(second == null);
        Assert.Same(first, Keeper.instance);
    }

    [Fact]
    public void SerialJobManagerRunsJobsInOrderAndWaitsForCoroutineJobs()
    {
        UnityHost.Reset();
        SerialJobManager.ClearAllJob();
        SerialJobManager.CreateJobManager();
        var order = new List<string>();
        IEnumerator slow() { yield return new WaitForSeconds(1f); order.Add("slow"); }
        SerialJobManager.AddJob(slow);
        SerialJobManager.AddJob(() => order.Add("after"));
        SerialJobManager.AddJob(p => order.Add(p), "param");
        Assert.Empty(order);
        UnityHost.Run(0.5f);
        // Half a second in, the coroutine job is still waiting and the two later jobs have not
        // started.
        Assert.Empty(order);
        Assert.False(SerialJobManager.IsJobClear());
        UnityHost.Run(1f);
        Assert.Equal(new[] { "slow", "after", "param" }, order);
        Assert.True(SerialJobManager.IsJobClear());
        Assert.Equal(3, SerialJobManager.EndedJobCount());
    }
}
