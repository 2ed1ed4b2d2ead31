/*
 * Controls the main camera's view of the world. Once FApp.World exists, Initialize moves the
 * camera to the world's center in x and y, keeping z, and sets the orthographic size straight to
 * its target. Each frame, Update then eases the size toward that target. The target depends on the
 * screen's shape through GetOrthoSize.
 */
using UnityEngine;

public class FCamera : MonoBehaviour
{
    public enum Modes
    {
        None = 0,
        World,
        Hero
    }

    public Modes Mode = Modes.None;
    public float Damping = 0.1f;
    public float OrthoDamping = 0.25f;
    public float OrthoSizeHorizontal = 4.0f;
    public float OrthoSizeVertical = 5.0f;

    protected Vector3 mDesiredPosition = Vector3.zero;
    protected Vector3 mSmoothDampVelocity = Vector3.zero;
    protected float mSmoothOrthoVelocity;

    private void Awake()
    {
        // The object is renamed only if an FApp instance already exists.
        if (FApp.Instance == null)
        {
            return;
        }
        name = "Camera";
    }

    private void Start()
    {
    }

    public float GetOrthoSize()
    {
        // Landscape screens use the horizontal size, and square or portrait screens use the
        // vertical one. For example, 1920x1080 gives 4.
        if (Screen.width > Screen.height)
        {
            return OrthoSizeHorizontal;
        }
        else
        {
            return OrthoSizeVertical;
        }
    }

    public void Initialize()
    {
        if (FApp.World == null)
        {
            return;
        }

        Mode = Modes.World;
        
        Vector3 position = transform.position;
        position.x = FApp.World.CenterOfWorld.x;
        position.y = FApp.World.CenterOfWorld.y;
        transform.position = position;

        // Clears the carried velocities so easing starts from rest after the sudden jump.
        mSmoothDampVelocity = Vector3.zero;
        mSmoothOrthoVelocity = 0;

        Camera.main.orthographicSize = GetOrthoSize();
    }

    // Update is called once per frame
    private void Update()
    {
        float deltaTime = Time.deltaTime;

        //Zoom out smoothly
        float orthoSizeDiff = Camera.main.orthographicSize - GetOrthoSize();
        // A gap within FUtil.Epsilon counts as settled, so no easing happens.
        if (Mathf.Abs(orthoSizeDiff) > FUtil.Epsilon)
        {
            if (orthoSizeDiff < 0)
            {
                // SmoothDamp reaches the target in about OrthoDamping seconds with no speed limit,
                // and mSmoothOrthoVelocity keeps the speed from one frame to the next.
                float orthoSize = Mathf.SmoothDamp(Camera.main.orthographicSize, GetOrthoSize(),
                                                    ref mSmoothOrthoVelocity, OrthoDamping,
                                                    Mathf.Infinity, deltaTime);

                Camera.main.orthographicSize = orthoSize;
            }
            else
            {
                float orthoSize = Mathf.SmoothDamp(Camera.main.orthographicSize, GetOrthoSize(),
                                                    ref mSmoothOrthoVelocity, OrthoDamping,
                                                    Mathf.Infinity, deltaTime);

                Camera.main.orthographicSize = orthoSize;
            }
        }
    }

	public void Zoom(float value)
	{

	}
}
