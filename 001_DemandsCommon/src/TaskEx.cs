/*
 * Task helpers: shared completed boolean results, extension forms of Task.WhenAll, wrapping a
 * value as a completed task, and RunSync, which blocks the caller on a completion source until an
 * async delegate finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Demands.Common;

public static class TaskEx
{
    public static readonly Task<bool> Success = Task.FromResult(true); 
    public static readonly Task<bool> Failure = Task.FromResult(false);
    
    public static async Task<TResult[]> WhenAll<TResult>(this IEnumerable<Task<TResult>> self)
    {
        return await Task.WhenAll(self);
    }

    public static async Task WhenAll(this IEnumerable<Task> self)
    {
        await Task.WhenAll(self);
    }
        
    public static TResult RunSync<TResult>(Func<Task<TResult>> func)
    {
        var tcs = new TaskCompletionSource<TResult>();

        // The outer task from StartNew is not awaited; the delegate's outcome reaches the caller
        // only through tcs.
        Task.Factory.StartNew(async () =>
        {
            try
            {
                var result = await func();
                tcs.TrySetResult(result);
            }
            catch (Exception exc)
            {
                tcs.TrySetException(exc);
            }
        });

        // Blocks until tcs completes; a failure from func surfaces here wrapped in an
        // AggregateException.
        return tcs.Task.Result;
    }

    public static void RunSync(Func<Task> func)
    {
        var tcs = new TaskCompletionSource<bool>();

        Task.Factory.StartNew(async () =>
        {
            try
            {
                await func();
                tcs.TrySetResult(true);
            }
            catch (Exception exc)
            {
                tcs.TrySetException(exc);
            }
        });

        // Same blocking wait; exceptions from func also arrive wrapped in an AggregateException.
        tcs.Task.Wait();
    }

    public static Task<TResult> AsTask<TResult> (this TResult self) => Task.FromResult(self);
}
