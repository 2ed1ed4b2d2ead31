/*
 * Loads achievement definitions from the Achievements text resource into a static table keyed by
 * each definition's ID attribute, then pushes their progress to Google Play Games through
 * FGooglePlayGames. Init must run before any sync call can find anything. It builds a subclass for
 * each XML element from the element name, lets it read its attributes, finishes it with PostLoad,
 * and stores it. Every report flows from FAchievement.ReportProgress into
 * FAchievementManager.ReportProgress, which scales the fraction to a percentage and translates the
 * ID through a fixed name map before sending. Sync runs for all entries on authentication, for one
 * entry by ID, or for the entries listed under a stat ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Scoopy;

/// <summary>
/// Base for one achievement. Subclasses supply a fraction that ReportProgress turns into a
/// percentage, so 1 means 100.
/// </summary>
public class FAchievement 
{
    /// <summary>
    /// Read from the element's ID attribute. It is both the key in the manager's table and the key
    /// looked up in mIdMap when reporting.
    /// </summary>
    public string ID;

    public FAchievement()
    {
    }

    /// <summary>
    /// The base returns 0, so an achievement that does not override this always reports 0 percent.
    /// </summary>
    public virtual float GetProgressFraction()
    {
        return 0f;
    }

    public virtual void ReportProgress()
    {
        FAchievementManager.ReportProgress(ID, GetProgressFraction());
    }

    public virtual bool LoadXml(XmlElement root)
    {
        // Returns false when the ID attribute is absent or empty, and Init then skips the element
        // without storing it.
        ID = root.GetAttribute("ID");
        if (string.IsNullOrEmpty(ID)) {
            Debug.LogError("missing achievement ID");
            return false;
        }
        return true;
    }

    public virtual void PostLoad()
    {
    }

    /// <summary>
    /// Chooses the subclass from the XML element name. Only "CompleteTutorial" is recognised; any
    /// other name yields null, which Init logs as an unknown type and skips.
    /// </summary>
    public static FAchievement AllocateNodeForXmlNode(XmlNode xmlNode)
    {
        if (xmlNode.Name == "CompleteTutorial")
            return new FAchievementCompleteTutorial();
        else
            return null;
    }
}

public class FAchievementCompleteTutorial : FAchievement
{
    public FAchievementCompleteTutorial()
    {
    }

    public override float GetProgressFraction()
    {
        return 0f;
    }
}

public class FAchievementManager
{
    /// <summary>
    /// Loaded achievements keyed by ID; GetByName and SyncAchievements read from here.
    /// </summary>
    protected static Dictionary<string, FAchievement> mAchievements;
    /// <summary>
    /// Lists of achievements per stat ID, read by SyncForStat and StatHasAchievements. A missing
    /// key means the stat has no achievements.
    /// </summary>
    protected static Dictionary<string, List<FAchievement>> mAchievementsForStat;
    protected static Dictionary<string, List<FAchievement>> mAchievementsForQuest;
    protected static bool mInitialized;
    /// <summary>
    /// Translates the ID used in the XML into the identifier name passed to FGooglePlayGames. An ID
    /// with no entry here is logged and never reported.
    /// </summary>
    protected static Dictionary<string, string> mIdMap;

    static FAchievementManager()
    {
        mAchievements = new Dictionary<string, FAchievement>();
        mAchievementsForStat = new Dictionary<string, List<FAchievement>>();
        mAchievementsForQuest = new Dictionary<string, List<FAchievement>>();
        mInitialized = false;

        mIdMap = new Dictionary<string, string> {
            {"UnlockWarrior", "ACHIEVEMENT_ID_UNLOCK_WARRIOR"},
            {"UnlockVillager", "ACHIEVEMENT_ID_UNLOCK_VILLAGER"},
            {"UnlockPriest", "ACHIEVEMENT_ID_UNLOCK_PRIEST"},
            {"UnlockArcher", "ACHIEVEMENT_ID_UNLOCK_ARCHER"},
            {"UnlockHunter", "ACHIEVEMENT_ID_UNLOCK_HUNTER"},
            {"UnlockPrizeBox", "ACHIEVEMENT_ID_UNLOCK_PRIZE_BOX"},
            {"UnlockGranary", "ACHIEVEMENT_ID_UNLOCK_GRANARY"},
            {"UnlockTemple", "ACHIEVEMENT_ID_UNLOCK_TEMPLE"},
            {"UnlockQuarry", "ACHIEVEMENT_ID_UNLOCK_QUARRY"},
            {"UnlockLumberCamp", "ACHIEVEMENT_ID_UNLOCK_LUMBER_CAMP"},
            {"UnlockTower", "ACHIEVEMENT_ID_UNLOCK_TOWER"},
            {"UnlockSlinger", "ACHIEVEMENT_ID_UNLOCK_SLINGER"},
            {"UpgradeChieftain", "ACHIEVEMENT_ID_UPGRADE_CHIEFTAIN"},
            {"UpgradeWarrior", "ACHIEVEMENT_ID_UPGRADE_WARRIOR"},
            {"UpgradeVillager", "ACHIEVEMENT_ID_UPGRADE_VILLAGER"},
            {"UpgradePriest", "ACHIEVEMENT_ID_UPGRADE_PRIEST"},
            {"UpgradeArcher", "ACHIEVEMENT_ID_UPGRADE_ARCHER"},
            {"UpgradeHunter", "ACHIEVEMENT_ID_UPGRADE_HUNTER"},
            {"UpgradeSlinger", "ACHIEVEMENT_ID_UPGRADE_SLINGER"},
            {"CompleteEpisode1", "ACHIEVEMENT_ID_COMPLETE_EPISODE_1"},
            {"CompleteEpisode2", "ACHIEVEMENT_ID_COMPLETE_EPISODE_2"},
            {"CompleteEpisode3", "ACHIEVEMENT_ID_COMPLETE_EPISODE_3"},
            {"CompleteEpisode4", "ACHIEVEMENT_ID_COMPLETE_EPISODE_4"},
            {"CompleteEpisode5", "ACHIEVEMENT_ID_COMPLETE_EPISODE_5"},
            {"CompleteEpisode6", "ACHIEVEMENT_ID_COMPLETE_EPISODE_6"},
            {"CompleteEpisode7", "ACHIEVEMENT_ID_COMPLETE_EPISODE_7"},
            {"CompleteEpisode8", "ACHIEVEMENT_ID_COMPLETE_EPISODE_8"},
            {"CompleteEpisode9", "ACHIEVEMENT_ID_COMPLETE_EPISODE_9"},
            {"Episode1Perfection", "ACHIEVEMENT_ID_EPISODE_1_PERFECTION"},
            {"Episode2Perfection", "ACHIEVEMENT_ID_EPISODE_2_PERFECTION"},
            {"Episode3Perfection", "ACHIEVEMENT_ID_EPISODE_3_PERFECTION"},
            {"Episode4Perfection", "ACHIEVEMENT_ID_EPISODE_4_PERFECTION"},
            {"Episode5Perfection", "ACHIEVEMENT_ID_EPISODE_5_PERFECTION"},
            {"Episode6Perfection", "ACHIEVEMENT_ID_EPISODE_6_PERFECTION"},
            {"Episode7Perfection", "ACHIEVEMENT_ID_EPISODE_7_PERFECTION"},
            {"Episode8Perfection", "ACHIEVEMENT_ID_EPISODE_8_PERFECTION"},
            {"Episode9Perfection", "ACHIEVEMENT_ID_EPISODE_9_PERFECTION"},
        };
    }

    public static bool Initialized
    {
        get { return mInitialized; }
    }

    public static void Init()
    {
        // Once a load has succeeded, further calls do nothing. A failed load leaves mInitialized
        // false, so a later call tries again.
        if (mInitialized)
            return;

        XmlDocument xmlDocument = new XmlDocument();

        try {
            // Load XML file
            TextAsset textAsset = (TextAsset) Resources.Load("Achievements", typeof(TextAsset));
            // A missing resource leaves textAsset null, and the dereference throws into the catch
            // below like any parse error.
            xmlDocument.LoadXml(textAsset.text);
            XmlElement root = xmlDocument.DocumentElement;
            if (root == null) {
                Debug.LogError("Failed to load/parse achievement file");
                return;
            }

            foreach (XmlNode childNode in root.ChildNodes) {
                if (childNode.NodeType != XmlNodeType.Element) {
                    continue;
                }
                
                FAchievement newNode = FAchievement.AllocateNodeForXmlNode(childNode);
                if (newNode == null) {
                    Debug.Log("unknown achievement type: " + childNode.Name);
                    continue;
                }

                // Element nodes are XmlElement instances, so this as-cast yields a real element
                // after the NodeType check above.
                bool success = newNode.LoadXml(childNode as XmlElement);
                if (!success)
                    continue;

                newNode.PostLoad();

                // Dictionary.Add throws on a repeated ID. The catch then stops loading the
                // remaining elements and leaves mInitialized false, while entries already added
                // stay in the table.
                mAchievements.Add(newNode.ID, newNode);
            }
        } catch (Exception e) {
            Debug.LogError("Failed to load/parse achievement file: " + e.ToString());
            return;
        }

        // Reached only when every element was processed without an exception.
        mInitialized = true;

        // If the local user is already signed in, progress is pushed at once; otherwise
        // Authenticated has to be called after sign-in.
        if (Social.localUser != null && Social.localUser.authenticated) {
            Authenticated();
        }
    }

    public static void AddAchievementForStat(FAchievementStat achievement, string statID)
    {
    }

    public static void ShowAchievementsUI()
    {
        FGooglePlayGames.ShowAchievementsUI();
    }

    // Reports the progress of every loaded achievement
    public static void SyncAchievements()
    {
        foreach (KeyValuePair<string, FAchievement> kvp in mAchievements) {
            FAchievement achievement = kvp.Value;
            achievement.ReportProgress();
        }
    }

    public static void SyncForStat(string statID)
    {
        List<FAchievement> achievements = null;
        // TryGetValue leaves the list null for an unknown stat, so the method returns without
        // reporting.
        mAchievementsForStat.TryGetValue(statID, out achievements);
        if (achievements == null)
            return;

        foreach (FAchievement achievement in achievements) {
            achievement.ReportProgress();
        }
    }

    // Returns true if any achievements are tied to the specified stat
    public static bool StatHasAchievements(string statID)
    {
        List<FAchievement> achievements = null;
        mAchievementsForStat.TryGetValue(statID, out achievements);
        if (achievements == null)
            return false;

        // An empty list counts the same as no list.
        if (achievements.Count <= 0)
            return false;

        return true;
    }

    /// <summary>
    /// Looks up by the ID attribute, not the element name, and returns null for an ID that was not
    /// loaded.
    /// </summary>
    public static FAchievement GetByName(string achievementName)
    {
        FAchievement result = null;
        mAchievements.TryGetValue(achievementName, out result);
        return result;
    }

    public static void SyncByName(string achievementName)
    {
        FAchievement achievement = GetByName(achievementName);
        // Unknown IDs are ignored silently.
        if (achievement == null)
            return;

        achievement.ReportProgress();
    }

    public static void ReportProgress(string achievementID, float fractionComplete)
    {
        // Progress is sent only while the active profile is the default one. For any other profile
        // the call returns before anything is reported.
        if (!FProfileManager.ActiveProfile.IsDefault)
            return;

        // Example: a fraction of 0.25 becomes 25 percent.
        float percentComplete = 100f * fractionComplete;

        string val = string.Empty;
        if (mIdMap.TryGetValue(achievementID, out val))
        {
            FGooglePlayGames.ReportProgress(val, percentComplete);
        }
        else
        {
            Debug.Log("No mapping from achievement " + achievementID + " for Google Play");
        }
    }

    /// <summary>
    /// Resends every loaded achievement. Init also calls it when the user is already signed in at
    /// load time.
    /// </summary>
    public static void Authenticated()
    {
        SyncAchievements();
    }

    public static void ResetAchievements()
    {
    }
}
