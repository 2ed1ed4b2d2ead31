/*
 * Builds data for drawing a source skinned mesh with a destination's skeleton. It copies the
 * source mesh and matches each source bone by name to a bone in the destination's bone list.
 */
using System;
using UnityEngine;

public class FSkeletonRemapInfo {
  public Mesh RemapMesh;
  public Transform RootBone;
  public Transform[] BoneList;
}

public class FSkeletonRemapPair {
  public FSkeletonRemapPair() {

  }
}

public class FSkeletonRemap {
  public FSkeletonRemap() {

  }

  public static FSkeletonRemapInfo GetSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest) {
    return null;
  }

  public static FSkeletonRemapInfo CreateSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest) {
    FSkeletonRemapInfo info = new FSkeletonRemapInfo();

    // Instantiate makes a copy, so changing RemapMesh leaves the shared source asset untouched.
    info.RemapMesh = UnityEngine.Object.Instantiate(source.sharedMesh) as Mesh;
    info.RootBone = FUtil.FindBone(source.rootBone.name, dest.bones);

    Transform[] transforms = new Transform[source.bones.Length];
    // The output keeps source bone order, because the mesh's bone weights refer to bones by index
    // in source.bones.
    for (int i = 0; i < source.bones.Length; ++i) {
      string sourceBoneName = source.bones[i].name;
      Transform t = FUtil.FindBone(sourceBoneName, dest.bones);
      transforms[i] = t;
    }
    info.BoneList = transforms;

    return info;
}
}
