/*
 * Abstract serializable base for replay data, holding a version number and a car id.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class BaseReplayData {
    public int    Version { get; set; }
    public string CarId   { get; set; }

    protected BaseReplayData() { }
}
