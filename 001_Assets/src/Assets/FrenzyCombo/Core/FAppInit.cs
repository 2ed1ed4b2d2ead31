/*
 * Runs FApp.Init when this component's GameObject first wakes.
 */
using UnityEngine;

public class FAppInit : MonoBehaviour
{
    private void Awake()
    {
        FApp.Init();
    }
}
