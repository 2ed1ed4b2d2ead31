using System.Xml;
using UnityEngine;

/// <summary>
/// A goal of a level map: <Objective Name Type Resource|ItemType Count Fail Icon CategoryIcon FailTip>,
/// with an optional <Visual> child. Type says what is counted for the human player: Score, Resource (the
/// amount of Resource collected), or Create, Train, Kill, Spawn, Power, Active (counts of items of the
/// abstract type ItemType). It is
/// completed once the count reaches Count; a Fail objective is never completed, it fails when the count
/// drops below Count (keep a unit alive). Texts: <stringIDRoot>.<Name>.Progress ({0} count, {1} goal)
/// and .FailText.
/// </summary>
public class FObjective
{
	public enum Types
	{
		Score,
		Resource,
		Create,
		Train,
		Kill,
		Spawn,
		Power,
		Active,
	}

	public enum States
	{
		None,
		Active,
		Completed,
		Failed,
	}

	public string Name { get; set; }
	public Types Type { get; set; }
	public string Target { get; set; }
	public int Count { get; set; }
	public bool FailObjective { get; set; }
	public States State { get; set; }

	public string Icon { get; set; }
	public string CategoryIcon { get; set; }
	public FVisualDefinition VisualDefinition { get; set; }
	public string FailedTipName { get; set; }
	public string FailText { get; set; }

	protected string mProgressStringID;

	public bool Active { get { return State == States.Active; } }
	public bool Completed { get { return State == States.Completed; } }
	public bool Failed { get { return State == States.Failed; } }

	public float Progress
	{
		get { return (Count <= 0) ? 1.0f : Mathf.Clamp01((float)GetCurrentCount() / Count); }
	}

	public bool ReadXml(XmlElement root, string stringIDRoot)
	{
		Name = root.GetAttrib("Name", string.Empty);
		Count = root.GetAttrib("Count", 1);
		FailObjective = root.GetAttrib("Fail", false);
		FailedTipName = root.GetAttrib("FailTip", string.Empty);
		State = States.None;

		Types type = Types.Score;
		if(!FUtil.EnumTryParse<Types>(root.GetAttrib("Type", "Score"), ref type))
		{
			return false;
		}
		Type = type;
		Target = root.GetAttrib((type == Types.Resource) ? "Resource" : "ItemType", string.Empty);

		Icon = root.GetAttrib("Icon", string.Empty);
		if(FUtil.Valid(Icon) && !Icon.Contains(".png")) Icon += ".png";
		CategoryIcon = root.GetAttrib("CategoryIcon", string.Empty);
		if(FUtil.Valid(CategoryIcon) && !CategoryIcon.Contains(".png")) CategoryIcon += ".png";

		mProgressStringID = stringIDRoot + "." + Name + ".Progress";
		FailText = FLoc.GetString(stringIDRoot + "." + Name + ".FailText", false);

		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType == XmlNodeType.Element && node.Name == "Visual") {
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(node as XmlElement);
			}
		}

		return true;
	}

	public void StartGame()
	{
		State = States.Active;
		Update();
	}

	// Completion and failure stay once reached
	public void Update()
	{
		if(!Active) {
			return;
		}

		int current = GetCurrentCount();
		if(FailObjective) {
			if(current < Count) State = States.Failed;
		} else if(current >= Count) {
			State = States.Completed;
		}
	}

	public int GetCurrentCount()
	{
		FWorld world = FApp.World;
		if(world == null || world.ControlPlayer == null) {
			return 0;
		}

		switch(Type) {
		case Types.Score:	return world.ControlPlayer.Score;
		case Types.Resource:	return world.ControlPlayer.CollectedResources.GetAmount(Target);
		case Types.Create:	return world.GetAbstractItemCount(Target);
		case Types.Train:	return world.GetAbstractItemTrainCount(Target);
		case Types.Kill:	return world.GetAbstractItemKillCount(Target);
		case Types.Spawn:	return world.GetAbstractItemSpawnCount(Target);
		case Types.Power:	return world.GetAbstractItemPowerCount(Target);
		case Types.Active:	return world.GetAbstractItemActiveCount(Target);
		}
		return 0;
	}

	public string GetProgressString()
	{
		return FLoc.Format(mProgressStringID, Mathf.Min(GetCurrentCount(), Count), Count);
	}

	// What the objective icon shows: the count still to reach, or the count held for a Fail objective
	public string GetNumberProgressString()
	{
		int current = GetCurrentCount();
		return (FailObjective ? current : Mathf.Max(0, Count - current)).ToString();
	}
}
