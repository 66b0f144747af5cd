/*
 * Checks the frame utilities as EngineLoop.Frame drives them: the update queues' order, removal
 * and error handling, ThreadedJob's task filtering, Event listeners, WPtr casting, layer save and
 * restore, and the factory's effect pool. UpdateQueue is static, so tests that leave items in it
 * clear the queues themselves. Item records each callback it receives in calls and then runs a
 * replaceable action.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// The three interfaces each declare next and prev, so they are implemented explicitly.
        /// That way each queue keeps its own pair of links in the one object.
        /// </summary>
        class Item : IUpdatable, ILateUpdatable, IFixedUpdatable
        {
            public readonly List<string> calls = new List<string>();
            public Action onUpdate = () => { }, onLate = () => { }, onFixed = () => { };
            IUpdatable IUpdatable.next { get; set; }
            IUpdatable IUpdatable.prev { get; set; }
            ILateUpdatable ILateUpdatable.next { get; set; }
            ILateUpdatable ILateUpdatable.prev { get; set; }
            IFixedUpdatable IFixedUpdatable.next { get; set; }
            IFixedUpdatable IFixedUpdatable.prev { get; set; }
            public void DoUpdate() { calls.Add("update"); onUpdate(); }
            public void DoLateUpdate() { calls.Add("late"); onLate(); }
            public void DoFixedUpdate() { calls.Add("fixed"); onFixed(); }
        }

        [Fact]
        public void UpdateQueueRunsEachQueueEveryFrameUntilRemoved()
        {
            UpdateQueue.Require();
            Item item = new Item();
            UpdateQueue.AddToUpdateQueue(item);
            UpdateQueue.AddToLateUpdateQueue(item);
            UpdateQueue.AddToFixedUpdateQueue(item);
            EngineLoop.Frame();
            EngineLoop.Frame();
            // Within a frame the fixed queue runs first, then update, then late; two frames repeat
            // the pattern.
            Assert.Equal(new[] { "fixed", "update", "late", "fixed", "update", "late" }, item.calls);

            UpdateQueue.RemoveFromUpdateQueue(item);
            UpdateQueue.RemoveFromLateUpdateQueue(item);
            UpdateQueue.RemoveFromFixedUpdateQueue(item);
            EngineLoop.Frame();
            Assert.Equal(6, item.calls.Count);
            Assert.False(UpdateQueue.IsUpdating(item));
        }

        [Fact]
        public void UpdateQueueSurvivesSelfRemovalAndFailingItems()
        {
            UpdateQueue.Require();
            Item first = new Item(), leaving = new Item(), failing = new Item(), last = new Item();
            // leaving removes itself inside its own DoUpdate, and failing throws on every call.
            // The counts show that a throw neither stops the items after it (last runs twice) nor
            // drops the thrower (failing runs twice), while leaving runs once.
            leaving.onUpdate = () => UpdateQueue.RemoveFromUpdateQueue(leaving);
            failing.onUpdate = () => { throw new InvalidOperationException("item failed"); };
            foreach (Item item in new[] { first, leaving, failing, last }) UpdateQueue.AddToUpdateQueue(item);
            EngineLoop.Frame();
            EngineLoop.Frame();
            Assert.Equal(2, first.calls.Count);
            Assert.Single(leaving.calls);
            Assert.Equal(2, failing.calls.Count);
            Assert.Equal(2, last.calls.Count);
            // Left in the static queue, these four items would keep running in later tests.
            UpdateQueue.ClearUpdateQueue();
        }

        // The head of each queue leaves it during its own call: the rest of that queue still runs in that frame.
        [Fact]
        public void EachQueueRunsTheRestWhenItsHeadLeaves()
        {
            UpdateQueue.Require();
            // Called before the test to drop whatever earlier tests left in any queue, which makes
            // head truly first. Called again after so nothing is left behind.
            Action clear = () => { UpdateQueue.ClearUpdateQueue(); UpdateQueue.ClearLateUpdateQueue(); UpdateQueue.ClearFixedUpdateQueue(); };
            clear();
            Item head = new Item(), other = new Item();
            head.onUpdate = () => UpdateQueue.RemoveFromUpdateQueue(head);
            head.onLate = () => UpdateQueue.RemoveFromLateUpdateQueue(head);
            head.onFixed = () => UpdateQueue.RemoveFromFixedUpdateQueue(head);
            foreach (Item item in new[] { head, other })
            {
                UpdateQueue.AddToUpdateQueue(item);
                UpdateQueue.AddToLateUpdateQueue(item);
                UpdateQueue.AddToFixedUpdateQueue(item);
            }
            EngineLoop.Frame();
            Assert.Equal(new[] { "fixed", "update", "late" }, head.calls);
            Assert.Equal(new[] { "fixed", "update", "late" }, other.calls);
            clear();
        }

        [Fact]
        public void ThreadedJobRunsOnlyTasksThatNeedProcessing()
        {
            ThreadedJob job = new ThreadedJob();
            bool skippedRan = false;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Flag 0 marks a task to pass over and 1 a task to run. skippedRan is read only after
            // the task pushed second has signalled, within five seconds.
            job.PushTask(new Task { m_iNeedProcess = 0, m_proc = () => skippedRan = true });
            job.PushTask(new Task { m_iNeedProcess = 1, m_proc = () => done.Set() });
            Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(skippedRan);
            Assert.False(job.IsDone);
        }

        [Fact]
        public void ThreadedJobGoesOnAfterATaskFails()
        {
            ThreadedJob job = new ThreadedJob();
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The first task throws, yet the second still runs, so one failure doesn't stop the
            // worker.
            job.PushTask(new Task { m_iNeedProcess = 1, m_proc = () => { throw new InvalidOperationException("task failed"); } });
            job.PushTask(new Task { m_iNeedProcess = 1, m_proc = () => done.Set() });
            Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(job.IsDone);
        }

        [Fact]
        public void EventCallsItsListenersUntilRemoved()
        {
            Utils.Event<int> evt = new Utils.Event<int>();
            // Invoking with no listeners must not throw. Listeners then run in the order added: 2
            // gives 2 and -2, and after a is removed 3 reaches only b, as -3.
            evt.Invoke(1);
            List<int> heard = new List<int>();
            Action<int> a = x => heard.Add(x), b = x => heard.Add(-x);
            evt.AddListener(a);
            evt.AddListener(b);
            evt.Invoke(2);
            evt.RemoveListener(a);
            evt.Invoke(3);
            Assert.Equal(new[] { 2, -2, -3 }, heard);
        }

        [Fact]
        public void WPtrCastsToTheSameObject()
        {
            string text = "target";
            WPtr<object> ptr = new WPtr<object>(text);
            Assert.Same(text, ptr.Cast<string>().Obj);
            GC.KeepAlive(text);
        }

        [Fact]
        public void LayersAreSetAndRestoredOverTheWholeTree()
        {
            GameObject root = new GameObject("root");
            GameObject child = new GameObject("child");
            GameObject grandChild = new GameObject("grandChild");
            child.transform.SetParent(root.transform);
            grandChild.transform.SetParent(child.transform);
            child.layer = 3;
            grandChild.layer = 4;

            // CollectLayersInfo records every layer in the tree before they are overwritten.
            // SetLayerReqursive with an int writes one layer to all; with the LayersInfo it writes
            // each recorded layer back, root's default 0 included.
            LayersInfo saved = new LayersInfo();
            Layers.CollectLayersInfo(root.transform, saved);
            Layers.SetLayerReqursive(root.transform, 8);
            Assert.Equal(new[] { 8, 8, 8 }, new[] { root.layer, child.layer, grandChild.layer });

            Layers.SetLayerReqursive(root.transform, saved);
            Assert.Equal(new[] { 0, 3, 4 }, new[] { root.layer, child.layer, grandChild.layer });
            UnityEngine.Object.DestroyImmediate(root);
        }
   
        // The factory's effects come from a pool: an effect whose time is up is handed out again.
        [Fact]
        public void AnEffectWhoseTimeIsUpIsHandedOutAgain()
        {
            Play.Device();
            Transform prefab = LevelObjects.Factory.Instance.m_bullets[3].GetComponent<LevelObjects.Bullet>().m_explosionEffect;
            // Both spawns have a 0.1 lifetime. The first is still active at the second spawn, so
            // the pool must hand out another object.
            ObjectInPool first = LevelObjects.Factory.Instance.SpawnEffect(prefab, Vector3.zero, Quaternion.identity, 0.1f);
            ObjectInPool busy = LevelObjects.Factory.Instance.SpawnEffect(prefab, Vector3.zero, Quaternion.identity, 0.1f);
            Assert.NotSame(first, busy);
            // The condition never holds, so this only lets time run to the 0.3 limit, past the
            // effects' 0.1 lifetime; its result is ignored.
            Play.Until(() => false, 0.3f);
            Assert.False(first.gameObject.activeSelf);
            // The expired object is handed out again and reactivated, whatever position and
            // lifetime the new spawn asks for.
            Assert.Same(first, LevelObjects.Factory.Instance.SpawnEffect(prefab, Vector3.one, Quaternion.identity, 1f));
            Assert.True(first.gameObject.activeSelf);
        }
    }
}
