using System.Collections;
using UnityEngine;

//----------------
// The bootstrap is responsible for making sure nothing that relies on app init happens out of order
// When you start in the editor, several initialization paths can happen that will set up core initilization
// before the init happens normally. This runs after init to make sure everything is running just as if it were
// the first time through.
//----------------
public class FBootstrap : MonoBehaviour
{
    public enum StartModes
    {
        None = 0,
        MainMenu,
        MetaMap,
        Game
    }

    public StartModes StartMode = StartModes.None;
    public string MapFilename = string.Empty;

    private void Awake()
    {
    }

    private void Start()
    {
		Debug.Log ("bootstrap start");
		if (FApp.NeedsBootstrap)
		{
			Debug.Log ("bootstrap launch coroutine");
            FApp.NeedsBootstrap = false;
            StartCoroutine(Bootstrap());
		}
		else
		{
            DestroyObject(this);
		}
		Debug.Log ("bootstrap done");
    }
    
    IEnumerator Bootstrap()
    {
        FApp.Init();

        while (FApp.HUD == null || !FApp.HUD.Initialized)
        {
            yield return null;
        }
        
        if (StartMode == StartModes.MainMenu)
        {
            FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
        }
        else if (StartMode == StartModes.MetaMap)
        {
            FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

            if (!FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel)))
            {
                //  just focus on the center of the map
                FApp.HUD.PageMetaMap.FocusOnPosition(Vector2.zero);
            }
        }
        else if (StartMode == StartModes.Game)
        {
            FApp.HUD.LoadLevel(MapFilename);
            yield return null;

            if (FApp.World != null)
            {
                FApp.HUD.PushPage(FApp.HUD.PageGame);
            }
            else
            {
                FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
            }

            // wait one more frame for matches between bootstrap and level
            yield return null;
        }
        
        if (FApp.QueueShowRequests)
        {
            FApp.HUD.ShowRequests();
        }
        
        gameObject.SetActive(false);
        DestroyObject(this);
    }
}
