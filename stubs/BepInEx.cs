/*
 * Stand-in for BepInEx, the loader that hosts the plugin: the plugin attribute and the plugin base
 * class, whose Config reads BepInEx/config/<GUID>.cfg under the game's folder.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

    public string GUID { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    // The current folder stands for the game's folder.
    protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine("BepInEx", "config",
        ((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).GUID + ".cfg"));

    public ConfigFile Config { get; }
}
