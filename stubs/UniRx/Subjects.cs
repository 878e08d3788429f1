// Stand-in for UniRx's Subject<T>, AsyncSubject<T> and ReactiveProperty<T> over
// System.IObservable<T>. Notifications go out on the calling thread.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class Subject<T> : IObserver<T>, IObservable<T>
    {
        private readonly List<IObserver<T>> m_Observers = new List<IObserver<T>>();
        private bool m_Stopped;
        private Exception m_Error;

        public void OnNext(T value)
        {
            foreach (IObserver<T> o in Take(false, null))
            {
                o.OnNext(value);
            }
        }

        public void OnError(Exception error)
        {
            foreach (IObserver<T> o in Take(true, error))
            {
                o.OnError(error);
            }
        }

        public void OnCompleted()
        {
            foreach (IObserver<T> o in Take(true, null))
            {
                o.OnCompleted();
            }
        }

        /// <summary>After the end, a new observer gets the error or the completion at once.</summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (m_Observers)
            {
                if (!m_Stopped)
                {
                    m_Observers.Add(observer);
                    return Disposable.Create(() =>
                    {
                        lock (m_Observers)
                        {
                            m_Observers.Remove(observer);
                        }
                    });
                }
            }
            if (m_Error != null)
            {
                observer.OnError(m_Error);
            }
            else
            {
                observer.OnCompleted();
            }
            return Disposable.Create(null);
        }

        private IObserver<T>[] Take(bool stop, Exception error)
        {
            lock (m_Observers)
            {
                if (m_Stopped)
                {
                    return Array.Empty<IObserver<T>>();
                }
                IObserver<T>[] all = m_Observers.ToArray();
                if (stop)
                {
                    m_Stopped = true;
                    m_Error = error;
                    m_Observers.Clear();
                }
                return all;
            }
        }
    }

    /// <summary>Keeps the last value and sends it with the completion, also to later observers.</summary>
    public sealed class AsyncSubject<T> : IObserver<T>, IObservable<T>
    {
        private readonly Subject<T> m_Subject = new Subject<T>();
        private readonly object m_Gate = new object();
        private T m_Value;
        private bool m_HasValue;
        private bool m_Stopped;
        private Exception m_Error;

        public void OnNext(T value)
        {
            lock (m_Gate)
            {
                if (!m_Stopped)
                {
                    m_Value = value;
                    m_HasValue = true;
                }
            }
        }

        public void OnError(Exception error)
        {
            lock (m_Gate)
            {
                if (m_Stopped)
                {
                    return;
                }
                m_Stopped = true;
                m_Error = error;
            }
            m_Subject.OnError(error);
        }

        public void OnCompleted()
        {
            lock (m_Gate)
            {
                if (m_Stopped)
                {
                    return;
                }
                m_Stopped = true;
            }
            if (m_HasValue)
            {
                m_Subject.OnNext(m_Value);
            }
            m_Subject.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (m_Gate)
            {
                if (!m_Stopped)
                {
                    return m_Subject.Subscribe(observer);
                }
            }
            if (m_Error != null)
            {
                observer.OnError(m_Error);
                return Disposable.Create(null);
            }
            if (m_HasValue)
            {
                observer.OnNext(m_Value);
            }
            observer.OnCompleted();
            return Disposable.Create(null);
        }
    }

    public interface IReactiveProperty<T> : IObservable<T>
    {
        T Value { get; set; }
    }

    /// <summary>A value whose observers get the current value on subscribing and each change after.</summary>
    public class ReactiveProperty<T> : IReactiveProperty<T>
    {
        private readonly Subject<T> m_Changed = new Subject<T>();
        private T m_Value;

        /// <summary>
        /// Unlike UniRx's ReactiveProperty, this one has no parameterless constructor, no
        /// SetValueAndForceNotify and no Dispose, so a value changes only through Value and its
        /// observers are never completed.
        /// </summary>
        public ReactiveProperty(T initialValue)
        {
            m_Value = initialValue;
        }

        public T Value
        {
            get => m_Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    m_Value = value;
                    m_Changed.OnNext(value);
                }
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(m_Value);
            return m_Changed.Subscribe(observer);
        }
    }
}
