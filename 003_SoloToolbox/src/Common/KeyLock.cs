/*
 * Serializes async work per key: EnterLock gets or creates the key's one-slot semaphore and bumps
 * its count under _sync, then awaits it; ExitLock releases it and drops both map entries when the
 * count falls to zero.
 */
using Solo.Toolbox.Extensions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Solo.Toolbox.Common;

public class KeyLock<TKey>
{
    private readonly Dictionary<TKey, SemaphoreSlim> _lockMap = [];
    private readonly Dictionary<TKey, int> _lockCounterMap = [];
    private readonly object _sync = new();

    public async Task EnterLock(TKey key)
    {
        SemaphoreSlim lockObj;
        lock (_sync)
        {
            lockObj = _lockMap.GetOrAdd(key, _ => new SemaphoreSlim(1));
            _lockCounterMap[key] = _lockCounterMap.GetOrDefault(key) + 1;
        }

        await lockObj.WaitAsync();
    }

    public void ExitLock(TKey key)
    {
        lock (_sync)
        {
            _lockMap[key].Release();
            int counter = _lockCounterMap[key];
            _lockCounterMap[key] = counter - 1;
            // Example: with counter 2, another caller still holds or awaits the semaphore, so both
            // entries stay.
            if (counter > 1)
            {
                return;
            }

            _lockCounterMap.Remove(key);
            _lockMap.Remove(key);
        }
    }
}
