/*
 * Runs objects' per-frame, late and fixed-step callbacks from one persistent MonoBehaviour, using
 * three intrusive circular doubly linked lists whose links are stored on the objects themselves.
 * Each queue keeps a head and a current pointer, and a member is marked only by a non-null prev,
 * so adding a member twice is ignored. The Update, LateUpdate and FixedUpdate loops call each
 * member once per pass and tolerate members being added, moved or removed from inside their own
 * callbacks. This works because the insert, remove and clear methods shift current to the
 * successor of any node they unlink. Require creates the shared instance that the overloads
 * without a queue argument use, and Awake keeps only one such instance alive.
 */
using System;

using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Implements all three queue interfaces itself, so the singleton owns one head/current pair
    /// for each kind of callback; the static methods that take a queue argument work on any other
    /// implementation too.
    /// </summary>
    public class UpdateQueue : MonoBehaviour, IUpdateQueue, ILateUpdateQueue, IFixedUpdateQueue
    {
        #region Update 队列

        /// <summary>
        /// Shared queue used by every overload without a queue argument; Awake sets it and
        /// OnDestroy clears it.
        /// </summary>
        static UpdateQueue _instance;
        /// <summary>
        /// Counts Require calls not yet matched by a Release.
        /// </summary>
        static int _requireCount = 0;

        /// <summary>
        /// Creates a GameObject carrying this component only on the first request and only when no
        /// instance exists yet; Awake then registers it as the shared instance. Every call adds one
        /// to the count, so each Require should be paired with a Release.
        /// </summary>
        public static void Require()
        {
            if (_requireCount == 0)
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("UpdateQueue");
                    go.AddComponent<UpdateQueue>();
                }
            }
            _requireCount++;
        }

        public static void Release()
        {
            // Undoes one Require.
            _requireCount--;
            if (_requireCount == 0)
            {
                if (_instance != null)
                {
                }
            }
        }

        /// <summary>
        /// Membership test: nodes in a ring always have a non-null prev, and both removal and
        /// clearing reset it to null.
        /// </summary>
        public static bool IsUpdating(IUpdatable updatable)
        {
            return updatable.prev != null;
        }

        /// <summary>
        /// Walks the ring once and calls DoUpdate on each member. An exception is logged, and the
        /// pass continues with the next member.
        /// </summary>
        public static void Update(IUpdateQueue queue)
        {
            IUpdatable updatable = queue.head;
            if (updatable != null)
            {
                IUpdatable first = updatable;
                do
                {
                    // Publishing the running node lets Remove or Insert move current on to its
                    // successor if they unlink it during its own callback.
                    queue.current = updatable;
                    try
                    {
                        updatable.DoUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    IUpdatable current = queue.current;

                    // An unchanged current means the first node is still in place, so the inner
                    // loop below handles the rest of the ring and the outer loop then ends.
                    if (current == updatable)
                    {
                        IUpdatable next = updatable.next;
                        if (next != updatable)
                        {
                            //对于之后的 IUpdatable，因为可能会被前面的 IUpdatable.DoUpdate 改变顺序，而前面的元素始终不变化
                            //所以此处设置 current，始终保证跳过前面的元素。
                            queue.current = next;

                            //排除当前 updatable 的情况下轮询一圈。
                            do
                            {
                                try
                                {
                                    next.DoUpdate();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                // Example: ring A,B,C while B runs. If B removes itself,
                                // RemoveFromUpdateQueue sets current to C, so current differs from
                                // next and the loop continues at C instead of skipping it. C then
                                // leaves current unchanged, next advances to A, which is head, and
                                // the pass ends.
                                current = queue.current;

                                if (current == next)
                                {
                                    // head is re-read at every loop check, so a node appended at
                                    // the tail during the pass sits before head and still runs in
                                    // this pass.
                                    next = next.next;
                                    queue.current = next;
                                }
                                else
                                {
                                    // If the queue was cleared, current and head are both null, so
                                    // this assignment makes the loop condition false and the pass
                                    // stops.
                                    next = current;
                                }
                            } while (next != queue.head);
                        }
                        break;
                    }
                    else if (current == null)
                    {
                        // A null current means the queue was cleared, or its only member was
                        // removed, during the first callback.
                        break;
                    }

                    //updatable 可在 updatable.DoUpdate 时被其他调用改变顺序（加到队头、队尾、移除），current 将由对应的调用修改。
                    updatable = current;
                } while (updatable != first);
            }
        }

        /// <summary>
        /// Overloads without a queue use the singleton, so it must already exist, created by
        /// Require or by the component being present in a scene.
        /// </summary>
        public static void AddToUpdateQueue(IUpdatable updatable)
        {
            AddToUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Appends at the tail, just before head, so the new member runs after the existing ones. A
        /// node already in a queue (non-null prev) is left where it is, and an empty queue gets a
        /// one-node ring that points to itself.
        /// </summary>
        public static void AddToUpdateQueue(IUpdateQueue queue, IUpdatable updatable)
        {
            if (updatable.prev == null)
            {
                IUpdatable head = queue.head;
                if (head != null)
                {
                    // head.prev is the current tail.
                    IUpdatable prev = head.prev;
                    prev.next = updatable;
                    head.prev = updatable;
                    updatable.next = head;
                    updatable.prev = prev;
                }
                else
                {
                    updatable.next = updatable;
                    updatable.prev = updatable;
                    queue.head = updatable;
                }
            }
        }

        public static void InsertToUpdateQueue(IUpdatable updatable, IUpdatable beforeUpdatable)
        {
            InsertToUpdateQueue(_instance, updatable, beforeUpdatable);
        }

        /// <summary>
        /// Moves a member, or links a new one, so that it sits immediately before beforeUpdatable,
        /// which must already be in the ring. When beforeUpdatable is head, updatable becomes the
        /// new head.
        /// </summary>
        public static void InsertToUpdateQueue(IUpdateQueue queue, IUpdatable updatable, IUpdatable beforeUpdatable)
        {
            IUpdatable head = queue.head;
            IUpdatable prev = updatable.prev;
            if (prev != null)
            {
                if (updatable == head && beforeUpdatable == head)
                {
                    //已经插入队头。
                    return;
                }
                IUpdatable next = updatable.next;
                if (next == beforeUpdatable)
                {
                    //要插入的位置已经是 updatable 的位置。
                    return;
                }

                // Before unlinking, head and current must move on to next, so that a running pass
                // keeps its place.
                if (updatable == head)
                {
                    queue.head = next;
                }

                if (updatable == queue.current)
                {
                    queue.current = next;
                }

                //先移除当前位置
                prev.next = next;
                next.prev = prev;
            }

            //插入到目标位置。
            IUpdatable beforePrev = beforeUpdatable.prev;
            // Example: ring A,B,C with head A, moving C before A. C is unlinked, leaving A,B, and
            // then linked between B and A. Because the saved head equals A, C becomes head, which
            // gives C,A,B.
            beforePrev.next = updatable;
            beforeUpdatable.prev = updatable;
            updatable.next = beforeUpdatable;
            updatable.prev = beforePrev;

            // Compares against the head captured before unlinking; the first early return already
            // covers the case where updatable is both head and target.
            if (head == beforeUpdatable)
            {
                queue.head = updatable;
            }
        }

        public static void RemoveFromUpdateQueue(IUpdatable updatable)
        {
            RemoveFromUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Does nothing for a node that is not linked.
        /// </summary>
        public static void RemoveFromUpdateQueue(IUpdateQueue queue, IUpdatable updatable)
        {
            IUpdatable prev = updatable.prev;
            if (prev != null)
            {
                // A node that is its own prev is the sole member, so the queue becomes empty.
                // Clearing current makes a running pass stop.
                if (prev == updatable)
                {
                    queue.head = null;
                    queue.current = null;
                }
                else
                {
                    IUpdatable next = updatable.next;
                    prev.next = next;
                    next.prev = prev;

                    if (queue.head == updatable)
                    {
                        queue.head = next;
                    }

                    // Moving current to the successor lets Update continue without skipping or
                    // revisiting nodes when this runs inside a callback.
                    if (queue.current == updatable)
                    {
                        queue.current = next;
                    }
                }

                // Nulling both links marks the node as not queued, so it can be added again later.
                updatable.next = null;
                updatable.prev = null;
            }
        }

        public static void ClearUpdateQueue()
        {
            ClearUpdateQueue(_instance);
        }

        /// <summary>
        /// Clears current first, then walks from head.next back to head and nulls each node's
        /// links, so IsUpdating reports false for all of them. next is read before that node's
        /// links are cleared.
        /// </summary>
        public static void ClearUpdateQueue(IUpdateQueue queue)
        {
            queue.current = null;
            IUpdatable head = queue.head;
            if (head != null)
            {
                queue.head = null;
                IUpdatable updatable = head.next;
                head.prev = null;
                head.next = null;
                while (updatable != head)
                {
                    updatable.prev = null;
                    IUpdatable next = updatable.next;
                    updatable.next = null;
                    updatable = next;
                }
            }
        }

        #region IUpdateQueue 成员

        /// <summary>
        /// Each interface's properties are separate, so the Update list's pointers never mix with
        /// the LateUpdate and FixedUpdate ones.
        /// </summary>
        IUpdatable IUpdateQueue.head
        {
            get;
            set;
        }

        IUpdatable IUpdateQueue.current
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Unity calls this once per frame; it runs the instance's own Update queue.
        /// </summary>
        private void Update()
        {
            UpdateQueue.Update(this);
        }

        #endregion

        #region LateUpdate 队列

        /// <summary>
        /// Same membership rule as IsUpdating, applied to the LateUpdate links.
        /// </summary>
        public static bool IsLateUpdating(ILateUpdatable updatable)
        {
            return updatable.prev != null;
        }

        /// <summary>
        /// Same algorithm as Update, calling DoLateUpdate instead; the comments there explain how
        /// current is used when members change during callbacks.
        /// </summary>
        public static void LateUpdate(ILateUpdateQueue queue)
        {
            ILateUpdatable updatable = queue.head;
            if (updatable != null)
            {
                ILateUpdatable first = updatable;
                do
                {
                    queue.current = updatable;
                    try
                    {
                        updatable.DoLateUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    ILateUpdatable current = queue.current;

                    if (current == updatable)
                    {
                        ILateUpdatable next = updatable.next;
                        if (next != updatable)
                        {
                            //对于之后的 ILateUpdatable，因为可能会被前面的 ILateUpdatable.DoLateUpdate 改变顺序，而前面的元素始终不变化
                            //所以此处设置 current，始终保证跳过前面的元素。
                            queue.current = next;

                            //排除当前 updatable 的情况下轮询一圈。
                            do
                            {
                                try
                                {
                                    next.DoLateUpdate();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                // As in Update, a changed current already names the successor of a
                                // removed or moved node.
                                current = queue.current;

                                if (current == next)
                                {
                                    next = next.next;
                                    queue.current = next;
                                }
                                else
                                {
                                    next = current;
                                }
                            } while (next != queue.head);
                        }
                        break;
                    }
                    else if (current == null)
                    {
                        break;
                    }

                    //updatable 可在 updatable.DoLateUpdate 时被其他调用改变顺序（加到队头、队尾、移除），current 将由对应的调用修改。
                    updatable = current;
                } while (updatable != first);
            }
        }

        public static void AddToLateUpdateQueue(ILateUpdatable updatable)
        {
            AddToLateUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Tail append that ignores nodes already linked, as in AddToUpdateQueue.
        /// </summary>
        public static void AddToLateUpdateQueue(ILateUpdateQueue queue, ILateUpdatable updatable)
        {
            if (updatable.prev == null)
            {
                ILateUpdatable head = queue.head;
                if (head != null)
                {
                    ILateUpdatable prev = head.prev;
                    prev.next = updatable;
                    head.prev = updatable;
                    updatable.next = head;
                    updatable.prev = prev;
                }
                else
                {
                    updatable.next = updatable;
                    updatable.prev = updatable;
                    queue.head = updatable;
                }
            }
        }

        public static void InsertToLateUpdateQueue(ILateUpdatable updatable, ILateUpdatable beforeUpdatable)
        {
            InsertToLateUpdateQueue(_instance, updatable, beforeUpdatable);
        }

        /// <summary>
        /// Same move-before rule as InsertToUpdateQueue, applied to the LateUpdate links.
        /// </summary>
        public static void InsertToLateUpdateQueue(ILateUpdateQueue queue, ILateUpdatable updatable, ILateUpdatable beforeUpdatable)
        {
            ILateUpdatable head = queue.head;
            ILateUpdatable prev = updatable.prev;
            if (prev != null)
            {
                if (updatable == head && beforeUpdatable == head)
                {
                    //已经插入队头。
                    return;
                }
                ILateUpdatable next = updatable.next;
                if (next == beforeUpdatable)
                {
                    //要插入的位置已经是 updatable 的位置。
                    return;
                }

                if (updatable == head)
                {
                    queue.head = next;
                }

                if (updatable == queue.current)
                {
                    queue.current = next;
                }

                //先移除当前位置
                prev.next = next;
                next.prev = prev;
            }

            //插入到目标位置。
            ILateUpdatable beforePrev = beforeUpdatable.prev;
            beforePrev.next = updatable;
            beforeUpdatable.prev = updatable;
            updatable.next = beforeUpdatable;
            updatable.prev = beforePrev;

            if (head == beforeUpdatable)
            {
                queue.head = updatable;
            }
        }

        public static void RemoveFromLateUpdateQueue(ILateUpdatable updatable)
        {
            RemoveFromLateUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Same unlinking as RemoveFromUpdateQueue, including moving head and current to the
        /// successor.
        /// </summary>
        public static void RemoveFromLateUpdateQueue(ILateUpdateQueue queue, ILateUpdatable updatable)
        {
            ILateUpdatable prev = updatable.prev;
            if (prev != null)
            {
                if (prev == updatable)
                {
                    queue.head = null;
                    queue.current = null;
                }
                else
                {
                    ILateUpdatable next = updatable.next;
                    prev.next = next;
                    next.prev = prev;

                    if (queue.head == updatable)
                    {
                        queue.head = next;
                    }

                    if (queue.current == updatable)
                    {
                        queue.current = next;
                    }
                }

                updatable.next = null;
                updatable.prev = null;
            }
        }

        public static void ClearLateUpdateQueue()
        {
            ClearLateUpdateQueue(_instance);
        }

        /// <summary>
        /// Same ring walk as ClearUpdateQueue.
        /// </summary>
        public static void ClearLateUpdateQueue(ILateUpdateQueue queue)
        {
            queue.current = null;
            ILateUpdatable head = queue.head;
            if (head != null)
            {
                queue.head = null;
                ILateUpdatable updatable = head.next;
                head.prev = null;
                head.next = null;
                while (updatable != head)
                {
                    updatable.prev = null;
                    ILateUpdatable next = updatable.next;
                    updatable.next = null;
                    updatable = next;
                }
            }
        }

        #region ILateUpdateQueue 成员

        ILateUpdatable ILateUpdateQueue.head
        {
            get;
            set;
        }

        ILateUpdatable ILateUpdateQueue.current
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Unity calls this after all Update calls in a frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateQueue.LateUpdate(this);
        }

        #endregion

        #region FixedUpdate 队列

        public static bool IsFixedUpdating(IFixedUpdatable updatable)
        {
            return updatable.prev != null;
        }

        /// <summary>
        /// Same algorithm as Update, calling DoFixedUpdate instead. It is driven by Unity's fixed
        /// timestep, so it can run zero or several times in one frame.
        /// </summary>
        public static void FixedUpdate(IFixedUpdateQueue queue)
        {
            IFixedUpdatable updatable = queue.head;
            if (updatable != null)
            {
                IFixedUpdatable first = updatable;
                do
                {
                    queue.current = updatable;
                    try
                    {
                        updatable.DoFixedUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    IFixedUpdatable current = queue.current;

                    if (current == updatable)
                    {
                        IFixedUpdatable next = updatable.next;
                        if (next != updatable)
                        {
                            //对于之后的 IFixedUpdatable，因为可能会被前面的 IFixedUpdatable.DoFixedUpdate 改变顺序，而前面的元素始终不变化
                            //所以此处设置 current，始终保证跳过前面的元素。
                            queue.current = next;

                            //排除当前 updatable 的情况下轮询一圈。
                            do
                            {
                                try
                                {
                                    next.DoFixedUpdate();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                current = queue.current;

                                if (current == next)
                                {
                                    next = next.next;
                                    queue.current = next;
                                }
                                else
                                {
                                    next = current;
                                }
                            } while (next != queue.head);
                        }
                        break;
                    }
                    else if (current == null)
                    {
                        break;
                    }

                    //updatable 可在 updatable.DoFixedUpdate 时被其他调用改变顺序（加到队头、队尾、移除），current 将由对应的调用修改。
                    updatable = current;
                } while (updatable != first);
            }
        }

        public static void AddToFixedUpdateQueue(IFixedUpdatable updatable)
        {
            AddToFixedUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Tail append that ignores nodes already linked, as in AddToUpdateQueue.
        /// </summary>
        public static void AddToFixedUpdateQueue(IFixedUpdateQueue queue, IFixedUpdatable updatable)
        {
            if (updatable.prev == null)
            {
                IFixedUpdatable head = queue.head;
                if (head != null)
                {
                    IFixedUpdatable prev = head.prev;
                    prev.next = updatable;
                    head.prev = updatable;
                    updatable.next = head;
                    updatable.prev = prev;
                }
                else
                {
                    updatable.next = updatable;
                    updatable.prev = updatable;
                    queue.head = updatable;
                }
            }
        }

        public static void InsertToFixedUpdateQueue(IFixedUpdatable updatable, IFixedUpdatable beforeUpdatable)
        {
            InsertToFixedUpdateQueue(_instance, updatable, beforeUpdatable);
        }

        /// <summary>
        /// Same move-before rule as InsertToUpdateQueue, applied to the FixedUpdate links.
        /// </summary>
        public static void InsertToFixedUpdateQueue(IFixedUpdateQueue queue, IFixedUpdatable updatable, IFixedUpdatable beforeUpdatable)
        {
            IFixedUpdatable head = queue.head;
            IFixedUpdatable prev = updatable.prev;
            if (prev != null)
            {
                if (updatable == head && beforeUpdatable == head)
                {
                    //已经插入队头。
                    return;
                }
                IFixedUpdatable next = updatable.next;
                if (next == beforeUpdatable)
                {
                    //要插入的位置已经是 updatable 的位置。
                    return;
                }

                if (updatable == head)
                {
                    queue.head = next;
                }

                if (updatable == queue.current)
                {
                    queue.current = next;
                }

                //先移除当前位置
                prev.next = next;
                next.prev = prev;
            }

            //插入到目标位置。
            IFixedUpdatable beforePrev = beforeUpdatable.prev;
            beforePrev.next = updatable;
            beforeUpdatable.prev = updatable;
            updatable.next = beforeUpdatable;
            updatable.prev = beforePrev;

            if (head == beforeUpdatable)
            {
                queue.head = updatable;
            }
        }

        public static void RemoveFromFixedUpdateQueue(IFixedUpdatable updatable)
        {
            RemoveFromFixedUpdateQueue(_instance, updatable);
        }

        /// <summary>
        /// Same unlinking as RemoveFromUpdateQueue, including moving head and current to the
        /// successor.
        /// </summary>
        public static void RemoveFromFixedUpdateQueue(IFixedUpdateQueue queue, IFixedUpdatable updatable)
        {
            IFixedUpdatable prev = updatable.prev;
            if (prev != null)
            {
                if (prev == updatable)
                {
                    queue.head = null;
                    queue.current = null;
                }
                else
                {
                    IFixedUpdatable next = updatable.next;
                    prev.next = next;
                    next.prev = prev;

                    if (queue.head == updatable)
                    {
                        queue.head = next;
                    }

                    if (queue.current == updatable)
                    {
                        queue.current = next;
                    }
                }

                updatable.next = null;
                updatable.prev = null;
            }
        }

        public static void ClearFixedUpdateQueue()
        {
            ClearFixedUpdateQueue(_instance);
        }

        /// <summary>
        /// Same ring walk as ClearUpdateQueue.
        /// </summary>
        public static void ClearFixedUpdateQueue(IFixedUpdateQueue queue)
        {
            queue.current = null;
            IFixedUpdatable head = queue.head;
            if (head != null)
            {
                queue.head = null;
                IFixedUpdatable updatable = head.next;
                head.prev = null;
                head.next = null;
                while (updatable != head)
                {
                    updatable.prev = null;
                    IFixedUpdatable next = updatable.next;
                    updatable.next = null;
                    updatable = next;
                }
            }
        }

        #region IFixedUpdateQueue 成员

        IFixedUpdatable IFixedUpdateQueue.head
        {
            get;
            set;
        }

        IFixedUpdatable IFixedUpdateQueue.current
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Unity calls this at each fixed physics step.
        /// </summary>
        private void FixedUpdate()
        {
            UpdateQueue.FixedUpdate(this);
        }

        #endregion

        /// <summary>
        /// Keeps a single instance: a later one destroys its own GameObject, and the kept one is
        /// marked to survive scene loads.
        /// </summary>
        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(this);
        }

        private void OnDestroy()
        {
            // ReferenceEquals stops a duplicate destroyed in Awake from clearing the surviving
            // instance, and it bypasses Unity's overloaded equality for destroyed objects.
            if (object.ReferenceEquals(_instance, this))
            {
                _instance = null;
            }

            // Unlinking every member leaves none of them marked as queued once the host is gone.
            ClearUpdateQueue(this);
            ClearLateUpdateQueue(this);
            ClearFixedUpdateQueue(this);
        }
    }
}
