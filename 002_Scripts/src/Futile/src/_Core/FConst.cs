/*
 * Constant aliases for the four FNode side values, usable wherever a constant expression is
 * needed.
 */
using System;

public static class FConst
{
	public const FNode.Sides CONST_LEFT = FNode.Sides.Left;
	public const FNode.Sides CONST_RIGHT = FNode.Sides.Right;
	public const FNode.Sides CONST_TOP = FNode.Sides.Top;
	public const FNode.Sides CONST_BOTTOM = FNode.Sides.Bottom;
}
