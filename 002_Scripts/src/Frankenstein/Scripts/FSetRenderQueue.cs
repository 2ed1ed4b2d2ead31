/*
 * Sets the render queue on this object's and its children's materials every frame.
 */
using UnityEngine;

public class FSetRenderQueue : MonoBehaviour {
  public int RenderQueue = 4000;

  public void Update() {
    gameObject.SetMaterialRenderQueueRecursive(RenderQueue);
  }
}
