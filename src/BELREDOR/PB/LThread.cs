/*
 * Runs a stack of LTask objects from a per-frame coroutine, starting at most one task per frame
 * and keeping up to ten running. Each running task is advanced by the frame's delta time until
 * Stop marks it done or its timer passes 10 seconds. Once as many tasks have finished as the stack
 * held at the start, the callback fires and the coroutine ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    public class LRunTake
    {
        public static IEnumerator<float> RunTakes(Stack<LTask> takeStack, UnityAction callback)
        {
            List<LTask> WorkList = new List<LTask>();

            List<LTask> DoneList = new List<LTask>();

            // Counted up front; with an empty stack this is 0, so the callback fires after the
            // first frame.
            int taskCount = takeStack.Count;
            while (true)
            {
                yield return 0;
                if (WorkList.Count < 10 && takeStack.Count > 0)
                {
                    LTask task = takeStack.Pop();
                    task.Run();
                    WorkList.Add(task);
                }
                foreach (var item in WorkList)
                {
                    item.Update(Time.deltaTime);
                    if (item.IsDone)
                    {
                        DoneList.Add(item);
                    }
                }
                // Finished tasks are removed after the loop, because removing from WorkList while
                // enumerating it would throw. DoneList is never emptied, so its size counts all
                // finished tasks.
                foreach (var item in DoneList)
                {
                    WorkList.Remove(item);
                }
                if (taskCount == DoneList.Count)
                {
                    if (callback != null)
                        callback.Invoke();
                    break;
                }
            }
        }
    }

    public class LTask
    {
        public UnityAction action;
        public bool IsDone = false;

        float timer;
        public void Run()
        {
            IsDone = false;
            timer = 0;
            if (action != null)
            {
                action.Invoke();
            }
        }
        public void Stop()
        {
            IsDone = true;
        }
        public void Update(float t)
        {
            if (IsDone)
            {
                return;
            }

            timer += t;
            // A task that is never stopped still finishes once its summed frame times exceed 10.
            if (timer > 10)
            {
                IsDone = true;
            }
        }
    }
}
