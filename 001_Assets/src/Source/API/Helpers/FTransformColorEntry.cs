/*
 * Bundles an integer transform index, a Unity Color and a root GameObject into one record with
 * public, writable fields.
 */
using UnityEngine;

public class FTransformColorEntry {
    public int TransformIndex;
    public Color TransformColor;
    public GameObject Root;

    public FTransformColorEntry(int transformIndex, Color transformColor, GameObject root) {
        TransformIndex = transformIndex;
        TransformColor = transformColor;
        Root = root;
    }
}
