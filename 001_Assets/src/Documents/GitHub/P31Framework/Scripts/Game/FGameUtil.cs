/*
 * Static helpers for game code. They spawn loot from a loot table so that each item flies along a
 * parabolic arc and then homes on a target, gather descendants of a named type, and run actions
 * later through coroutines hosted on the shared plugin relay instance. Loot spawning refills one
 * static results list on every call, so that list only ever holds the latest evaluation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class FGameUtil
{
    /// <summary>
    /// Scratch list that the loot table fills on each spawn. It is cleared first, so nothing
    /// carries over between calls.
    /// </summary>
    protected static List<GameObject> msLootResults = new List<GameObject>();
    

    public static void SpawnAutoMagnetLoot(Vector3 spawnPosition, GameObject target, FLootTable lootTable)
    {
    }

    public static void SpawnAutoMagnetLoot(Vector3 spawnPosition, GameObject target, FLootTable lootTable,
                                            Vector3 horizontalDirection)
    {
        if (lootTable == null)
        {
            return;
        }

        // Depth is forced to 1.8 whatever the caller passed. Final positions keep this z because
        // only x and y offsets are added below.
        spawnPosition.z = 1.8f;
        msLootResults.Clear();
        if (lootTable != null)
        {
            lootTable.Evaluate(msLootResults, FApp.World.Random);
        }

        for (int i = 0; i < msLootResults.Count; i++)
        {
            if (msLootResults[i] == null)
            {
                continue;
            }

            // Looks first for an object named with the "AutoMagnet" suffix and falls back to the
            // plain name. Entries with neither are skipped.
            GameObject lootObject = FObjectManager.GetObject(msLootResults[i].name + "AutoMagnet");
            if (lootObject == null)
            {
                lootObject = FObjectManager.GetObject(msLootResults[i].name);
            }

            if (lootObject == null)
            {
                continue;
            }

            lootObject.transform.position = spawnPosition;
            FParabolicMotion parabolicMotion = lootObject.GetComponent<FParabolicMotion>();
            if (parabolicMotion == null)
            {
                parabolicMotion = lootObject.AddComponent<FParabolicMotion>();
            }
            // Items fan out along horizontalDirection.x, starting 6 units away and spaced 1.5
            // apart. With x = 1, item 0 lands 6 out and item 2 lands 9 out, each raised by a
            // random 0–2 in y. Because i also counts skipped entries, gaps stay where null results
            // were.
            Vector3 finalPosition = spawnPosition + 
                new Vector3(horizontalDirection.x * (i * 1.5f + 6), 
                            FApp.World.Random.RangeFloat(0, 2), 0);
            parabolicMotion.FinalPosition = finalPosition;
            parabolicMotion.FlightTime = 1.0f;
            // The arc peaks 4 to 6 units above the landing height, not above the spawn point.
            parabolicMotion.MaxHeight = finalPosition.y + FApp.World.Random.RangeFloat(4, 6);
            parabolicMotion.CollectableDelay = 0.25f;

            FCollectable collectable = lootObject.GetComponent<FCollectable>();
            // Only collectable items get the magnet target, and they start as uncollectable. Other
            // items just fly the arc.
            if (collectable != null)
            {
                collectable.IsCollectable = false;
                parabolicMotion.AutoMagnetTarget = target;
            }
            // Init runs here only when the component will not run it itself on start.
            if (!parabolicMotion.InitOnStart)
            {
                parabolicMotion.Init();
            }
        }
    }
    
    /// <summary>
    /// Depth-first, pre-order walk that appends every matching descendant, but not the parent
    /// itself. Results is never cleared, and an unknown type name leaves it untouched.
    /// </summary>
    public static void FindChildrenRecursive(GameObject parent, string typeName,
                                             List<GameObject> results)
    {
        FType type = FTypeManager.GetTypeByName(typeName);
        if (type == FType.Unknown)
        {
            return ;
        }

        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject childObject = parent.transform.GetChild(i).gameObject;
            if (FTypeManager.IsType(childObject, type))
            {
                results.Add(childObject);
            }
            // Recurses into every child whether or not it matched, so matches under non-matching
            // objects are still found.
            FindChildrenRecursive(childObject, typeName, results);
        }
    }

    /// <summary>
    /// Coroutines run on the relay instance, so their lifetime follows that object.
    /// </summary>
    public static void StartCoroutine(IEnumerator routine)
    {
        FPluginRelay.Instance.StartCoroutine(routine);
    }

    public static void DelayExecute(float delaySeconds, Action function)
    {
        StartCoroutine(DoDelayExecute(delaySeconds, function));
    }

    public static IEnumerator DoDelayExecute(float delaySeconds, Action function)
    {
        // WaitForSeconds uses scaled time, so a zero time scale postpones the call.
        yield return new WaitForSeconds(delaySeconds);

        function();
    }

    public static void ExecuteAtEndOfFrame(Action function)
    {
        StartCoroutine(DoExecuteAtEndOfFrame(function));
    }

    public static IEnumerator DoExecuteAtEndOfFrame(Action function)
    {
        // The action runs after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();

        function();
    }
}
