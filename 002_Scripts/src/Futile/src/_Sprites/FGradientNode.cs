using System;

/// <summary>A node meant to hold a colour gradient; the game only declares fields of this type.</summary>
public class FGradientNode : FNode
{
}
