/*
 * Contract for JSON serialization, with generic and runtime-typed deserialization.
 */
using System;

namespace Demands.Common;

public interface IJsonSerializer
{
    string Serialize(object obj);
    T Deserialize<T>(string json);
    object Deserialize(string json, Type type);
}
