/*
 * Checks that date values in a configuration section are written in ISO form: Validate walks the
 * public instance properties of T recursively against the raw configuration strings, descending
 * into nested objects and into each element of arrays or generic collections, and gathers one
 * message per bad value. Errors are only logged, and the result is always success, so the options
 * are still accepted.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Solo.Toolbox.Configurations;

/// <summary>
/// Валидатор, проверяющий, что *все* свойства DateOnly/DateTime/DateTimeOffset
/// в конфигурационной секции записаны в строгом формате ISO-8601.
/// </summary>
public sealed class IsoDateOptionsValidator<T>(IConfiguration section, ILogger<IsoDateOptionsValidator<T>> logger) : IValidateOptions<T>
    where T : class
{
    public ValidateOptionsResult Validate(string? name, T options)
    {
        // The raw text comes from the injected section rather than from options, since bound
        // values no longer carry their text; name is ignored, and paths start with the type name,
        // as in MyOptions:Start.
        List<string> errors = ValidateSection(typeof(T), section, typeof(T).Name);
        if (errors.Count > 0)
        {
            logger.LogError(string.Join(Environment.NewLine, errors));
        }
        return ValidateOptionsResult.Success;
    }

    private List<string> ValidateSection(Type type, IConfiguration configSection, string prefix)
    {
        List<string> errors = [];

        PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        foreach (PropertyInfo prop in props)
        {
            string path = $"{prefix}:{prop.Name}";
            IConfigurationSection propSection = configSection.GetSection(prop.Name);
            Type propType = prop.PropertyType;
            // Unwrapping Nullable gives DateOnly?, DateTime? and DateTimeOffset? the same checks
            // as their plain types.
            Type underlying = Nullable.GetUnderlyingType(propType) ?? propType;

            if (underlying == typeof(DateOnly))
            {
                string? raw = propSection.Value;
                // A missing key yields a null Value and is not reported; a present value must
                // match yyyy-MM-dd exactly, so a single-digit month or day fails.
                if (raw != null && !DateOnly.TryParseExact(raw, _dateOnlyFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    errors.Add($"[{path}] ожидается формат 'yyyy-MM-dd', фактически: '{raw}'.");
                }
            }
            else if (underlying == typeof(DateTime))
            {
                string? raw = propSection.Value;
                // Accepts either a bare date or round-trip 'O' text; Styles tolerates leading,
                // trailing and inner whitespace and keeps the kind given by a Z or offset suffix.
                if (raw != null && !DateTime.TryParseExact(raw, _dateTimeFormats, CultureInfo.InvariantCulture, Styles, out _))
                {
                    errors.Add($"[{path}] ожидается 'yyyy-MM-dd' или полный ISO-8601 с временем/зоной (формат 'O'), фактически: '{raw}'.");
                }
            }
            else if (underlying == typeof(DateTimeOffset))
            {
                string? raw = propSection.Value;
                if (raw != null && !DateTimeOffset.TryParseExact(raw, _dateTimeFormats, CultureInfo.InvariantCulture, Styles, out _))
                {
                    errors.Add($"[{path}] ожидается 'yyyy-MM-dd' или ISO-8601 с временем/зоной (формат 'O'), фактически: '{raw}'.");
                }
            }
            else if (typeof(IEnumerable).IsAssignableFrom(underlying) && underlying != typeof(string))
            {
                // Для массивов или списков потенциально рекурсивно валидируем элементы каждого элемента
                int index = 0;
                // Each child section is one element, and index follows enumeration order to build
                // paths such as Prefix:Items[0].
                foreach (IConfigurationSection itemSec in propSection.GetChildren())
                {
                    // Определим тип элемента: если массив, взять из массива; если список, из аргумента дженерика
                    Type elemType = underlying.IsArray
                        ? underlying.GetElementType()!
                        : underlying.IsGenericType ? underlying.GetGenericArguments()[0] : typeof(object);

                    // Elements of a simple type produce no messages; only other element types are
                    // recursed into.
                    if (!IsSimple(elemType))
                    {
                        errors.AddRange(ValidateSection(elemType, itemSec, $"{path}[{index}]"));
                    }
                    index++;
                }
            }
            else if (!IsSimple(underlying))
            {
                // Вложенный объект: углубляемся
                errors.AddRange(ValidateSection(underlying, propSection, path));
            }
        }

        return errors;
    }

    /// <summary>
    /// Leaf types that hold no dates; the date types are matched earlier, and any other property
    /// type, such as a nested class, is recursed into.
    /// </summary>
    private static bool IsSimple(Type t)
    {
        return t.IsPrimitive
               || t.IsEnum
               || t == typeof(string)
               || t == typeof(Guid)
               || t == typeof(decimal)
               || t == typeof(double)
               || t == typeof(float);
    }

    /// <summary>
    /// TryParseExact passes a value if it matches any entry of the array exactly.
    /// </summary>
    private readonly string[] _dateOnlyFormats = ["yyyy-MM-dd"];
    private readonly string[] _dateTimeFormats = ["yyyy-MM-dd", "O"];
    private const DateTimeStyles Styles = DateTimeStyles.RoundtripKind
                                          | DateTimeStyles.AllowInnerWhite
                                          | DateTimeStyles.AllowLeadingWhite
                                          | DateTimeStyles.AllowTrailingWhite;
}
