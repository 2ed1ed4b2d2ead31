/*
 * Holds one tip: its display assets, its text and a state of none, active or complete. ReadXml
 * fills it from an element and can activate it. Update, called repeatedly, counts down while the
 * tip is active and not yet flagged. When the count reaches zero it raises NeedsAttention and asks
 * the game page to refresh its tips. The countdown stays paused until a caller clears
 * NeedsAttention.
 */
using System;
using System.Xml;
using UnityEngine;

public class FTip
{
	/// <summary>
	/// Default number of Update calls between attention prompts.
	/// </summary>
	public static int cDefaultAttentionInterval = 5;

	public enum States
	{
		None			= 0,
		Active			= 1,
		Complete		= 2,
	}

	public FTip(int id)
	{
		Initialize(id);
	}

	public int ID { get; set; }
	public string Name { get; set; }

	public FVisualDefinition	VisualDefinition		{ get; set; }
	public string Background						{ get; set; }
	public string IconOverlay						{ get; set; }
	public string TextOverlay						{ get; set; }

	//
	// Game logic
	//
	public States State { get; set; }
	public string Title { get; set; }
	public string Details { get; set; }
	public int AttentionInterval { get; set; }
	public int AttentionTimer { get; set; }
	protected int Attempts { get; set; }
	public int FailAttempts { get; set; }
	public int FirstValidLevel { get; set; }
	public bool NewlyActive { get; set; }
	public bool NeedsAttention { get; set; }

	public bool Active {
		get {
			return State == States.Active;
		}
	}

	public bool Complete {
		get {
			return State == States.Complete;
		}
	}

	/// <summary>
	/// Resets the public fields to defaults; Attempts and FailAttempts are left as they were.
	/// </summary>
	public void Initialize(int id)
	{
		ID = id;
		Name = string.Empty;

		VisualDefinition = null;
		Background = "HintBox.png";
		IconOverlay = string.Empty;
		TextOverlay = string.Empty;
		
		State = States.None;
		Title = string.Empty;
		Details = string.Empty;
		
		NewlyActive = false;
		NeedsAttention = false;
		AttentionTimer = cDefaultAttentionInterval;
		AttentionInterval = cDefaultAttentionInterval;
		FirstValidLevel = 0;
	}

	/// <summary>
	/// With a string ID root, text comes from the localisation keys root.Name.Title,
	/// root.Name.Details and root.Name.TextOverlay; otherwise it comes from attributes of the same
	/// names. Image names without ".png" get it appended. Always returns true.
	/// </summary>
	public bool ReadXml(XmlElement root, string stringIDRoot)
	{
		bool result = true;

		Name = root.GetAttrib("Name");

		Background = root.GetAttrib("Background", Background);
		if(FUtil.Valid(Background) && !Background.Contains(".png")) Background += ".png";
		IconOverlay = root.GetAttrib("IconOverlay", IconOverlay);
		if(FUtil.Valid(IconOverlay) && !IconOverlay.Contains(".png")) IconOverlay += ".png";

		if(FUtil.Valid(stringIDRoot)) {
			Title = FLoc.GetString(stringIDRoot + "." + Name + ".Title", false);
			Details = FLoc.GetString(stringIDRoot + "." + Name + ".Details", false);
			TextOverlay = FLoc.GetString(stringIDRoot + "." + Name + ".TextOverlay", false);
		} else {
			Title = root.GetAttrib("Title");
			Details = root.GetAttrib("Details");
			TextOverlay = root.GetAttrib("TextOverlay");
		}

		bool active = root.GetAttrib("Active", false);
		if(active) {
			MakeActive();
		}
		// The timer restarts at the interval read from XML, so AttentionInterval 3 needs three
		// active updates before the tip asks for attention.
		AttentionInterval = root.GetAttrib("AttentionInterval", cDefaultAttentionInterval);
		AttentionTimer = AttentionInterval;

		// Attempts defaults to -1, and FailAttempts starts equal to it.
		Attempts = root.GetAttrib("Attempts", -1);
		FailAttempts = Attempts;
		FirstValidLevel = root.GetAttrib("FirstValidLevel", 0);

		foreach(XmlNode node in root.ChildNodes) {
			// skip any non-element nodes
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			XmlElement element = node as XmlElement;

			// Each Visual child replaces the previous definition, so only the last one is kept.
			if(node.Name == "Visual") {
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
			}
		}

		return result;
	}
	
	public void MakeInactive()
	{
		State = States.None;
	}
	
	public void MakeActive()
	{
		State = States.Active;
		NewlyActive = true;
	}
	
	public void MakeComplete()
	{
		State = States.Complete;
	}

	/// <summary>
	/// Example: with interval 5, the fifth counted Update takes the timer from 1 to 0, resets it to
	/// 5 and sets NeedsAttention.
	/// </summary>
	public void Update()
	{
		if(Complete || !Active) {
			return;
		}

		if(!NeedsAttention) {
			AttentionTimer -= 1;
			if(AttentionTimer <= 0) {
				AttentionTimer = AttentionInterval;
				NeedsAttention = true;

				// try to update the next tip button glow immediately
				if(FApp.HUD.PageGame != null) {
					FApp.HUD.PageGame.UpdateTips = true;
				}
			}
		}
	}
}
