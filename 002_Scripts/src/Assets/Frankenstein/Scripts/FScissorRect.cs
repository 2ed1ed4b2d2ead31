/*
 * Limits a camera to a sub-rectangle of the screen but keeps the full-screen projection, so the
 * region crops the image instead of squashing it. Setting scissorRect applies the new rectangle at
 * once.
 */
using UnityEngine;

public class FScissorRect : MonoBehaviour {
  protected Rect mScissorRect = new Rect(0, 0, 1, 1);

  public Rect scissorRect {
    get { return mScissorRect; }
    set {
      mScissorRect = value;
      SetScissorRect(camera, mScissorRect);
    }
  }

  public static void SetScissorRect(Camera cam, Rect r) {
    // A negative origin is clipped: x=-0.2 with width 0.5 becomes x=0 and width 0.3.
    if (r.x < 0) { 
      r.width += r.x;
      r.x = 0;
    }

    if (r.y < 0) {
      r.height += r.y;
      r.y = 0;
    }

    // Keeps the rectangle inside the screen: x=0.8 with width 0.5 becomes width 0.2.
    r.width = Mathf.Min(1 - r.x, r.width);
    r.height = Mathf.Min(1 - r.y, r.height);

    // Resets to full screen first, so p is the projection for the whole view.
    cam.rect = new Rect(0, 0, 1, 1);
    cam.ResetProjectionMatrix();
    Matrix4x4 p = cam.projectionMatrix;

    cam.rect = r;
    Matrix4x4 s = Matrix4x4.TRS(
                          new Vector3(1.0f / r.width - 1.0f, 1.0f / r.height - 1.0f, 0),
                          Quaternion.identity,
                          new Vector3(1.0f / r.width, 1.0f / r.height, 1.0f));
    Matrix4x4 t = Matrix4x4.TRS(
                          new Vector3(-r.x * 2.0f / r.width, -r.y * 2.0f / r.height, 0),
                          Quaternion.identity,
                          Vector3.one);
    cam.projectionMatrix = t * s * p;
  }
}
