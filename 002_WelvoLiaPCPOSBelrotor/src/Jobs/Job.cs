using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace WelvoLia.PCPOS.Belrotor.Jobs
{
    /// <summary>
    /// Cancels jobs. Cancel after Dispose does nothing.
    /// </summary>
    public sealed class JobCancellationTokenSource : IDisposable
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();
        private readonly object _lock = new object();
        private bool _disposed;

        public JobCancellationTokenSource()
        {
            Token = _source.Token;
        }

        internal CancellationToken Token { get; }

        public void Cancel()
        {
            lock (_lock)
            {
                if (!_disposed)
                    _source.Cancel();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _source.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs named jobs, each on its own thread: jobs block on the network, and pool threads would
    /// starve each other.
    /// </summary>
    public static class Job
    {
        public static Job<T> Run<T>(Func<T> work, string name)
        {
            return Run(work, name, CancellationToken.None);
        }

        public static Job<T> Run<T>(Func<T> work, string name, JobCancellationTokenSource cancellation)
        {
            return Run(work, name, cancellation.Token);
        }

        private static Job<T> Run<T>(Func<T> work, string name, CancellationToken token)
        {
            return new Job<T>(Task.Factory.StartNew(work, token, TaskCreationOptions.LongRunning, TaskScheduler.Default), name);
        }
    }

    /// <summary>
    /// A running job. Waits and Result throw the job's own exception, not an AggregateException.
    /// </summary>
    public class Job<T>
    {
        private readonly Task<T> _task;

        internal Job(Task<T> task, string name)
        {
            _task = task;
            Name = name;
        }

        public string Name { get; }

        public T Result => _task.GetAwaiter().GetResult();

        public void Wait()
        {
            Wait(Timeout.Infinite);
        }

        /// <summary>
        /// False when the job has not ended within the time; -1 waits forever.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            try
            {
                return _task.Wait(milliseconds);
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// False when the wait is cancelled before the job ends.
        /// </summary>
        public bool Wait(JobCancellationTokenSource cancellation)
        {
            try
            {
                _task.Wait(cancellation.Token);
                return true;
            }
            catch (OperationCanceledException) when (cancellation.Token.IsCancellationRequested)
            {
                return false;
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
