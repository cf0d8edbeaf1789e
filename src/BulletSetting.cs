/*
 * Bundles the values one bullet flight needs, for BulletTower.Init to read.
 */
using System;
using UnityEngine;

public class BulletSetting
{ 
    public Vector3 StartPosition;
    public Transform TargetTransform;
    public float Speed;
    public float Damage;
    public Action Action;
}
