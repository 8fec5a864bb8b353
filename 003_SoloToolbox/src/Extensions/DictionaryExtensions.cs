using System;
using System.Collections.Generic;
using System.Globalization;

#pragma warning disable CS8604
#pragma warning disable IDE0034
#pragma warning disable CA1854

namespace Solo.Toolbox.Extensions;

/// <summary>
/// Предоставляет методы расширения для <see cref="IDictionary{TKey,TValue}"/>.
/// </summary>
public static class DictionaryExtensions
{
    public static string? GetString(this IDictionary<string, string> self, string key)
    {
        return GetParameterValue(self, key);
    }

    public static DateTime? GetDateTime(this IDictionary<string, string> self, string key)
    {
        string? value = GetParameterValue(self, key);
        // A missing key gives null, but a present value that fails to parse throws FormatException
        // instead of returning null.
        return value != null ? DateTime.Parse(value, CultureInfo.InvariantCulture) : null;
    }

    public static Guid? GetGuidOrDefault(this IDictionary<string, string> self, string key)
    {
        string? value = GetParameterValue(self, key);
        if (value == null)
        {
            return null;
        }

        // Unlike GetDateTime, a malformed value yields null rather than an exception.
        return !Guid.TryParse(value, out Guid guid) ? null : guid;
    }

    private static string? GetParameterValue(this IDictionary<string, string> self, string key)
    {
        return self.GetOrDefault(key);
    }

    /// <summary>
    /// Получает значение по ключу в словаре или возвращает значение по умолчанию, если ключ не найден.
    /// </summary>
    /// <typeparam name="TKey">Тип ключей в словаре.</typeparam>
    /// <typeparam name="TValue">Тип значений в словаре.</typeparam>
    /// <param name="self">Словарь, из которого осуществляется получение значения.</param>
    /// <param name="key">Ключ, по которому осуществляется поиск значения.</param>
    /// <returns>Значение, связанное с указанным ключом, или значение по умолчанию для типа TValue, если ключ не найден.</returns>
    public static TValue? GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key)
        where TKey : notnull
    {
        // For a reference TValue, a missing key and a stored null both return null, so callers
        // cannot tell them apart.
        return self.TryGetValue(key, out TValue? value) ? value : default;
    }

    /// <summary>
    /// Пытается получить значение для заданного ключа из словаря, либо добавляет новое.
    /// </summary>
    /// <typeparam name="TKey">Тип ключа.</typeparam>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    /// <param name="self">Словарь, в котором необходимо произвести поиск или добавление.</param>
    /// <param name="key">Ключ для поиска или добавления в словаре.</param>
    /// <param name="factory">Метод генерации значения, если ключ не найден в словаре.</param>
    /// <returns>Значение, связанное с заданным ключом.</returns>
    public static TValue? GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, Func<TKey, TValue> factory)
        where TKey : notnull
    {
        // Two lookups (ContainsKey then indexer); the factory runs only when the key is absent,
        // and it is not invoked under any lock here.
        if (self.ContainsKey(key))
        {
            return self[key];
        }

        TValue value = factory(key);
        self.Add(key, value);
        return value;
    }

    /// <summary>
    /// Объединяет два словаря, суммируя значения по одинаковым ключам.
    /// </summary>
    /// <typeparam name="TKey">Тип ключа в словарях.</typeparam>
    /// <param name="self">Текущий словарь, который нужно объединить.</param>
    /// <param name="other">Другой словарь, который нужно объединить с текущим.</param>
    public static void MergeAdd<TKey>(this IDictionary<TKey, int> self, IDictionary<TKey, int> other) where TKey : notnull
    {
        foreach (KeyValuePair<TKey, int> kvp in other)
        {
            // Keys only in other are copied as-is; e.g. {a:1} merged with {a:2, b:3} gives {a:3,
            // b:3}. Sums use unchecked int addition.
            if (self.ContainsKey(kvp.Key))
            {
                self[kvp.Key] += kvp.Value;
            }
            else
            {
                self.Add(kvp);
            }
        }
    }

    /// <summary>
    /// Добавляет или увеличивает значение по заданному ключу на указанное промежуток времени.
    /// </summary>
    /// <typeparam name="TKey">Тип ключа в словаре.</typeparam>
    /// <param name="self">Словарь, в который осуществляется добавление.</param>
    /// <param name="key">Ключ для добавления или увеличения значения.</param>
    /// <param name="value">Временной интервал, который нужно добавить или увеличить.</param>
    public static void SetOrAdd<TKey>(this IDictionary<TKey, TimeSpan> self, TKey key, TimeSpan value) where TKey : notnull
    {
        // Despite the name, an existing entry is increased, not replaced: 5s then SetOrAdd 3s
        // gives 8s.
        if (self.ContainsKey(key))
        {
            self[key] += value;
            return;
        }

        self.Add(key, value);
    }
}
