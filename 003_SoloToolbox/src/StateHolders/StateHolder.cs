using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solo.Toolbox.StateHolders;

/// <summary>
/// Представляет потокобезопасный контейнер для состояния с возможностью асинхронного наблюдения за изменениями.
/// </summary>
/// <typeparam name="T">Тип хранимого состояния.</typeparam>
public class StateHolder<T>
{
    private readonly object _lock = new();
    /// <summary>
    /// Each waiter gets the task of the next change; continuations run asynchronously so SetResult
    /// never runs observer code inside Set.
    /// </summary>
    private TaskCompletionSource<T> _next = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private T _current;

    protected StateHolder(T initState)
    {
        _current = initState;
    }
        
    /// <summary>
    /// Возвращает текущее состояние.
    /// </summary>
    /// <returns>The current state.</returns>
    public T Get()
    {
        lock (_lock)
        {
            return _current;
        }
    }
        
    /// <summary>
    /// Устанавливает новое состояние и уведомляет всех ожидающих подписчиков.
    /// </summary>
    /// <param name="state">Новое состояние для установки.</param>
    public void Set(T state)
    {
        TaskCompletionSource<T> current;
            
        lock (_lock)
        {
            _current = state;
            // The old source is swapped out under the lock, so each Set completes exactly one
            // source and later Observe calls get a fresh one.
            current = _next;
            _next = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
            
        // Completed outside the lock so observers resuming here cannot contend with _lock while
        // Set still holds it.
        current.SetResult(state);
    }

    /// <summary>
    /// Ожидает следующего изменения состояния без немедленного завершения.
    /// </summary>
    /// <returns>Задача, которая завершается при обновлении состояния.</returns>
    public Task<T> Observe()
    {
        // Returns only the next change, never the current value; a caller that needs the present
        // state must call Get first.
        lock (_lock)
        {
            return _next.Task;
        }
    }
        
    /// <summary>
    /// Ожидает, пока состояние не станет равным заданному значению.
    /// </summary>
    /// <param name="state">Указанное состояние для сравнения.</param>
    /// <returns>Задача, которая завершается, когда состояние становится равным заданному.</returns>
    public async Task ObserveBefore(T state)
    {
        // Takes the next-change task before reading the state, so a Set between the two still
        // wakes the loop; returns at once when the state already matches.
        var next = Observe();
        while (!EqualityComparer<T>.Default.Equals(Get(), state))
        {
            await next.ConfigureAwait(false);
            next = Observe();
        }
    }
}
