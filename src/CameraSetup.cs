/*
 * Serializable bundle of the x/y pan borders, the zoomed and unzoomed z limits, and a zoom speed.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraSetup
{
    public float borderLeft;
    public float borderRight;
    public float borderTop;
    public float borderBottom;
    public float zPosZoomed;
    public float zPosUnzoomed;
    public float zoomSpeed;
}
