using System;
using UnityEngine;

/// <summary>
/// Marks a serialized field as shown in the inspector but not editable there.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ShowOnlyAttribute : PropertyAttribute
{
}
