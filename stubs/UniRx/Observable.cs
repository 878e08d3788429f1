// Stand-in for UniRx's Observable factories (Timer, EveryUpdate, Start, Create), the Subscribe
// overloads and ObserveOnMainThread. Timer and EveryUpdate tick on EngineLoop.Updating, from the
// frame after the subscription; Start runs its work on the thread pool.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) =>
            new AnonymousObservable<T>(o => subscribe(new Observer<T>(o.OnNext, o.OnError, o.OnCompleted)) ?? Disposable.Create(null));

        /// <summary>Sends 0 and completes once the scaled time has passed (at the earliest the next frame).</summary>
        public static IObservable<long> Timer(TimeSpan dueTime) => new AnonymousObservable<long>(o =>
        {
            double elapsed = 0;
            return new FrameTicker(() =>
            {
                elapsed += Time.deltaTime;
                if (elapsed < dueTime.TotalSeconds)
                {
                    return true;
                }
                o.OnNext(0L);
                o.OnCompleted();
                return false;
            });
        });

        /// <summary>Sends 0, 1, 2 ... once a frame, from the next frame on.</summary>
        public static IObservable<long> EveryUpdate() => new AnonymousObservable<long>(o =>
        {
            long count = 0;
            return new FrameTicker(() =>
            {
                o.OnNext(count++);
                return true;
            });
        });

        /// <summary>Starts the action on the thread pool now; Unit or the error follows on that thread.</summary>
        public static IObservable<Unit> Start(Action action)
        {
            var subject = new AsyncSubject<Unit>();
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                try
                {
                    if (error != null)
                    {
                        subject.OnError(error);
                    }
                    else
                    {
                        subject.OnNext(Unit.Default);
                        subject.OnCompleted();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
            return subject;
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) =>
            source.Subscribe(new Observer<T>(null, null, null));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new Observer<T>(onNext, null, null));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(new Observer<T>(onNext, onError, null));

        /// <summary>Notifications from other threads are posted to the main thread's next frame; those
        /// raised on the main thread go out at once, unless earlier ones are still waiting.</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => new AnonymousObservable<T>(o =>
        {
            var gate = new MainThreadObserver<T>(o);
            IDisposable subscription = source.Subscribe(gate);
            return Disposable.Create(() =>
            {
                gate.m_Disposed = true;
                subscription.Dispose();
            });
        });
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> m_Subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            m_Subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer) => m_Subscribe(observer);
    }

    /// <summary>Stops after the first error or completion; an error without a handler is thrown.</summary>
    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> m_OnNext;
        private readonly Action<Exception> m_OnError;
        private readonly Action m_OnCompleted;
        private int m_Stopped;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            m_OnNext = onNext;
            m_OnError = onError;
            m_OnCompleted = onCompleted;
        }

        public void OnNext(T value)
        {
            if (m_Stopped == 0)
            {
                m_OnNext?.Invoke(value);
            }
        }

        public void OnError(Exception error)
        {
            if (Interlocked.Exchange(ref m_Stopped, 1) != 0)
            {
                return;
            }
            if (m_OnError == null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            m_OnError(error);
        }

        public void OnCompleted()
        {
            if (Interlocked.Exchange(ref m_Stopped, 1) == 0)
            {
                m_OnCompleted?.Invoke();
            }
        }
    }

    internal sealed class MainThreadObserver<T> : IObserver<T>
    {
        private readonly IObserver<T> m_Observer;
        private readonly ConcurrentQueue<Action> m_Queue = new ConcurrentQueue<Action>();
        private int m_Pending;
        internal volatile bool m_Disposed;

        public MainThreadObserver(IObserver<T> observer)
        {
            m_Observer = observer;
        }

        public void OnNext(T value) => Deliver(() => m_Observer.OnNext(value));

        public void OnError(Exception error) => Deliver(() => m_Observer.OnError(error));

        public void OnCompleted() => Deliver(m_Observer.OnCompleted);

        private void Deliver(Action notification)
        {
            if (EngineLoop.IsMainThread && Volatile.Read(ref m_Pending) == 0)
            {
                if (!m_Disposed)
                {
                    notification();
                }
                return;
            }
            Interlocked.Increment(ref m_Pending);
            m_Queue.Enqueue(notification);
            EngineLoop.Post(() =>
            {
                m_Queue.TryDequeue(out Action next);
                Interlocked.Decrement(ref m_Pending);
                if (!m_Disposed)
                {
                    next();
                }
            });
        }
    }

    /// <summary>Work done once a frame on EngineLoop.Updating, skipping the frame it was made in,
    /// until it returns false or is disposed.</summary>
    internal sealed class FrameTicker : IDisposable
    {
        private static readonly List<FrameTicker> s_All = new List<FrameTicker>();
        private readonly Func<bool> m_Step;
        private readonly int m_Frame = EngineLoop.CurrentFrame;
        private volatile bool m_Done;

        static FrameTicker()
        {
            EngineLoop.Updating += TickAll;
            EngineLoop.ResetRequested += () =>
            {
                lock (s_All)
                {
                    s_All.Clear();
                }
            };
        }

        public FrameTicker(Func<bool> step)
        {
            m_Step = step;
            lock (s_All)
            {
                s_All.Add(this);
            }
        }

        public void Dispose() => m_Done = true;

        private static void TickAll()
        {
            FrameTicker[] all;
            lock (s_All)
            {
                s_All.RemoveAll(t => t.m_Done);
                all = s_All.ToArray();
            }
            foreach (FrameTicker t in all)
            {
                if (t.m_Done || t.m_Frame == Time.frameCount)
                {
                    continue;
                }
                try
                {
                    t.m_Done = !t.m_Step() || t.m_Done;
                }
                catch (Exception e)
                {
                    t.m_Done = true;
                    Debug.LogException(e);
                }
            }
        }
    }
}
