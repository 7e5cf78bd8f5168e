/*
 * Stand-in for BepInEx's config system: entries bound from "Key = value" lines under "[Section]"
 * headers, with defaults for what the file lacks and ranges that keep values within bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly Dictionary<(string, string), string> values = new();

    public ConfigFile(string path)
    {
        // A missing file just means every entry keeps its default.
        if (!File.Exists(path)) return;
        var section = "";
        foreach (var line in File.ReadAllLines(path))
        {
            var text = line.Trim();
            var equals = text.IndexOf('=');
            if (text.StartsWith("[")) section = text.Trim('[', ']');
            else if (equals > 0 && !text.StartsWith("#"))
                values[(section, text.Substring(0, equals).Trim())] = text.Substring(equals + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) =>
        new(values.TryGetValue((section, key), out var text)
            ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue, configDescription);
}

public class ConfigEntry<T>
{
    private readonly AcceptableValueBase acceptableValues;
    private T value;

    internal ConfigEntry(T value, ConfigDescription description)
    {
        acceptableValues = description.AcceptableValues;
        Value = value;
    }

    // Kept within the acceptable values whether read from the file or set later.
    public T Value
    {
        get => value;
        set => this.value = acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
    }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
        AcceptableValues = acceptableValues;

    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T min, max;

    public AcceptableValueRange(T minValue, T maxValue)
    {
        min = minValue;
        max = maxValue;
    }

    public override object Clamp(object value) =>
        min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
}
