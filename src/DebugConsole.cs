/*
 * Declares two enums: kinds of debug information and screen positions for drawing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public enum DebugType
{
    Console,
    Memory,
    System,
    Screen,
    Quality,
    Environment
}
public enum DrawDirection
{
    Top,
    Left,
    Buttom,
    Right,
    TopLeftCorner,
    LowerLeftQuarter,
    TopRightCorner,
    LowerRightQuarter
}
