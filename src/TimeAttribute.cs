/*
 * Memberless marker attribute; with no AttributeUsage it can be applied to any kind of target.
 */
using System;
using UnityEngine;

public class TimeAttribute : Attribute
{
}
