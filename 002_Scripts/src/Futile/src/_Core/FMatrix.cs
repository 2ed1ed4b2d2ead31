/*
 * A mutable transform whose operations overwrite the instance in place. ConcatAndCopyValues and
 * Invert compute into locals first, so an instance may be one of its own inputs.
 */
using System;
using UnityEngine;

// A 2D affine transform: x' = a*x + c*y + tx, y' = b*x + d*y + ty.
public class FMatrix
{
	public float a = 1;
	public float b = 0;
	public float c = 0;
	public float d = 1;
	public float tx = 0;
	public float ty = 0;

	public FMatrix () {}

	public void Identity ()
	{
		a = 1; b = 0; c = 0; d = 1; tx = 0; ty = 0;
	}

	public void CopyValues (FMatrix m)
	{
		a = m.a; b = m.b; c = m.c; d = m.d; tx = m.tx; ty = m.ty;
	}

	// Rotation in degrees, clockwise; skewX in degrees shears x along y.
	public void SetScaleRotateSkewTranslate (float x, float y, float scaleX, float scaleY, float rotation, float skewX)
	{
		// Negated so that positive rotation turns clockwise with y up: 90 degrees at scale 1 gives
		// a=0, b=-1, c=1, d=0, which sends (1,0) to (0,-1).
		float r = -rotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos (r);
		float sin = Mathf.Sin (r);
		// A skew of 45 gives a shear of 1, so with no rotation (0,1) maps to (1,1).
		float shear = (float)Math.Tan (skewX * Mathf.Deg2Rad);
		a = cos * scaleX;
		b = sin * scaleX;
		c = (cos * shear - sin) * scaleY;
		d = (sin * shear + cos) * scaleY;
		tx = x;
		ty = y;
	}

	// this = first applied after second (first * second).
	public void ConcatAndCopyValues (FMatrix first, FMatrix second)
	{
		float na = first.a * second.a + first.c * second.b;
		float nb = first.b * second.a + first.d * second.b;
		float nc = first.a * second.c + first.c * second.d;
		float nd = first.b * second.c + first.d * second.d;
		float ntx = first.a * second.tx + first.c * second.ty + first.tx;
		float nty = first.b * second.tx + first.d * second.ty + first.ty;
		a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
	}

	// this = source * scale(sx, sy)
	public void PreScale (float sx, float sy, FMatrix source)
	{
		a = source.a * sx;
		b = source.b * sx;
		c = source.c * sy;
		d = source.d * sy;
		tx = source.tx;
		ty = source.ty;
	}

	public void Invert ()
	{
		float det = a * d - b * c;
		// A singular matrix, for example from a zero scale, becomes the identity instead of
		// dividing by zero.
		if (det == 0) {
			Identity ();
			return;
		}
		float na = d / det;
		float nb = -b / det;
		float nc = -c / det;
		float nd = a / det;
		// The translation is undone after the linear part: a=2, tx=10 inverts to a=0.5, tx=-5, so
		// 14 maps back to 2.
		float ntx = -(na * tx + nc * ty);
		float nty = -(nb * tx + nd * ty);
		a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
	}

	public FMatrix GetInverse ()
	{
		FMatrix m = new FMatrix ();
		m.CopyValues (this);
		m.Invert ();
		return m;
	}

	public Vector2 GetNewTransformedVector (Vector2 v)
	{
		return new Vector2 (a * v.x + c * v.y + tx, b * v.x + d * v.y + ty);
	}

	public void ApplyVector3FromLocalVector2 (ref Vector3 outVector, Vector2 localVector, float z)
	{
		outVector.x = a * localVector.x + c * localVector.y + tx;
		outVector.y = b * localVector.x + d * localVector.y + ty;
		outVector.z = z;
	}

	public float GetScaleX ()
	{
		return Mathf.Sqrt (a * a + b * b);
	}

	public float GetScaleY ()
	{
		// This includes the shear: a skew of 45 makes the result scaleY times the square root of
		// 2.
		return Mathf.Sqrt (c * c + d * d);
	}

	public float GetRotation ()
	{
		// Recovers the clockwise degrees given to SetScaleRotateSkewTranslate, from -180 to 180,
		// read from the x axis only.
		return -Mathf.Atan2 (b, a) * Mathf.Rad2Deg;
	}
}
