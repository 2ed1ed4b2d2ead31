/*
 * Static checkpoint, feedback and logging hooks whose bodies are empty, so calling them has no
 * effect.
 */
using UnityEngine;

public class FTestFlight
{
	public FTestFlight()
	{
	}

	public static void Init() {}
	
	public static void PassCheckpoint(string name) {}
	
	public static void OpenFeedbackView() {}
	
	public static void SubmitCustomFeedback(string feedback) {}
	
	public static void Log(string text) {}
}
