using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FCollectable : MonoBehaviour
{
    public bool IsCollectable = true;
    public string CollectSoundSetName;
    public string CollectionParticles;
    public bool CenterCollectionParticlesOnY;
    public bool OrientCollectionParticlesOnX;
    public bool DestroyWhenCollected = true;
    public bool AnimateToTargetWhenCollected = true;
    public bool ForceNoRotation = true;
    public bool AutoMagnetMode;

    protected FSoundSet mCollectSoundSet;

    public FCollectable()
    {
    }

    void Awake()
    {
    }

    void Start()
    {
        FObjectManagerEventHandler eventHandler = FObjectManager.GetEventHandler( gameObject );    
        eventHandler.GetObject += OnGetObject;
        eventHandler.ReleaseObject += OnReleaseObject;
        mCollectSoundSet = FApp.SoundManager.GetSoundSet( CollectSoundSetName );

        OnGetObject();
    }

    public virtual void OnGetObject()
    {
        Init();
    }

    protected virtual void OnReleaseObject()
    {
        RemoveParabolicMotion();
    }

    public virtual void Init()
    {
        if( ForceNoRotation )
        {
            transform.rotation = Quaternion.identity;
        }
        Vector3 p = transform.position;
        p.z = 0;
        transform.position = p;
    }


    public void RemoveParabolicMotion()
    {
        if( AutoMagnetMode == false )
        {
            //remove the parabolic motion, if its attached.
            FParabolicMotion parabolicMotion = gameObject.GetComponent<FParabolicMotion>();
            if( parabolicMotion != null )
            {
                GameObject.Destroy( parabolicMotion );
            }
        }
    }

    public IEnumerator DoCollect(GameObject target)
    {
        if (AnimateToTargetWhenCollected)
        {
            RemoveParabolicMotion();
            float velocity = 5;
            while( true )
            {
                //use the center of the character so that it doesn't look like the items are going to their feet.
                //You can change this if you want the items to go into the pockets, etc.
                Vector3 targetPos = target.transform.position;

                //usee the characterController to determine the characters "center"
                CharacterController cc = target.GetComponent<CharacterController>();
                if( cc != null )
                {
                    targetPos = cc.transform.position + cc.center;
                }

                float distanceFromTarget = Vector3.Distance( targetPos , gameObject.transform.position );
                float distanceToMove = velocity * Time.deltaTime;
                if( distanceFromTarget - distanceToMove < 0.5f)
                {
                    break;
                }
                gameObject.transform.position = Vector3.Lerp( gameObject.transform.position , targetPos , distanceToMove / distanceFromTarget );
                velocity += 75 * Time.deltaTime;

                yield return null;
            }
        }

        //HERE is the position of the character that we hit and we spawn the particles here
        //not after the slide down the pole.
        if( !string.IsNullOrEmpty(CollectionParticles) )
        {
            GameObject particle = FObjectManager.GetObject(CollectionParticles);
            if (particle != null)
            {
                Vector3 newPosition = gameObject.transform.position;

                particle.transform.position = newPosition;
                ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();
                if( particleSystem != null )
                {
                    particleSystem.Play();
                }
            }
        }

        yield return StartCoroutine( FinalizeCollect( target ) );

        if (DestroyWhenCollected)
        {
            DestroySelf();
        }
    }

    public void DestroySelf()
    {
        //trust that the game xml has us in the scene so that we can be cleaned up by Unity
        bool success = FObjectManager.ReleaseObject( gameObject );
        if( success == false )
        {
            //if the object manager doesn't have us, it might have been instantiated by hand
            GameObject.Destroy( gameObject );
        }
    }

    /// <summary>
    /// Called after the collection has a chance to run. Override this to do special behavior.
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public virtual IEnumerator FinalizeCollect( GameObject target)
    {
        if( mCollectSoundSet != null )
        {
            mCollectSoundSet.PlayAtPoint( gameObject.transform.position );
        }
        yield return null;
    }

    /// <summary>
    /// This will start the collect.
    /// Do NOT override this function. If you need special behavior, use FinalizeCollect to
    /// run at the end of the default collection behavior.
    /// </summary>
    /// <param name="target"></param>
    public virtual void Collect(GameObject target)
    {
        StartCoroutine( DoCollect( target ) );
    }

    protected void SpawnParticle( Vector3 position , float zOffset , string particles )
    {
        GameObject particle = FObjectManager.GetObject( particles );
        if( particle != null )
        {
            Vector3 newPosition = position;
            newPosition.z += zOffset;

            particle.transform.position = newPosition;
            ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();
            if( particleSystem != null )
            {
                particleSystem.Play();
            }
        }
    }
}
