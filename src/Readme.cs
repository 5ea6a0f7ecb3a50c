using System;
using UnityEngine;

/// <summary>
/// A simple scriptable object that holds readme content.
/// </summary>
public class Readme : ScriptableObject
{
    #pragma warning disable 0649

    /// <summary>
    /// Unity serialization fills these fields, so warning 649 (field never assigned) is suppressed
    /// around them.
    /// </summary>
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }

    #pragma warning restore 0649
}
