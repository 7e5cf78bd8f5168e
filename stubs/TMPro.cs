/*
 * Stand-in for TextMeshPro: a text component holding its string and alignment, drawn by nothing.
 */
using UnityEngine;

namespace TMPro;

public enum HorizontalAlignmentOptions
{
    Left,
    Center,
    Right
}

public class TMP_Text : MonoBehaviour
{
    public string text;
    public HorizontalAlignmentOptions horizontalAlignment;
}

public class TextMeshProUGUI : TMP_Text
{
    public bool IsActive() => gameObject.activeInHierarchy;
}
