/*
 * An empty shader type whose one shared instance is DefaultShader.
 */
using System;

public class FShader
{
	public static readonly FShader DefaultShader = new FShader ();
}
