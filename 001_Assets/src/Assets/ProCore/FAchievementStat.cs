// An achievement earned through a statistic (FStat); FAchievementManager files it under the stat's ID.
public class FAchievementStat : FAchievement
{
    public FAchievementStat()
    {
    }
}
