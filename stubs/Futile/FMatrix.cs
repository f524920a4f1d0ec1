// Stand-in for Futile's FMatrix: a 2D affine matrix (x' = a*x + c*y + tx, y' = b*x + d*y + ty) used for node transforms.
using UnityEngine;

public class FMatrix
{
	public float a = 1;
	public float b = 0;
	public float c = 0;
	public float d = 1;
	public float tx = 0;
	public float ty = 0;

	public void SetScaleSkewRotateT(float x, float y, float scaleX, float scaleY, float skewXTan, float skewYTan, float sin, float cos)
	{
		a = scaleX * (cos - sin * skewYTan);
		b = scaleX * (sin + cos * skewYTan);
		c = scaleY * (cos * skewXTan - sin);
		d = scaleY * (sin * skewXTan + cos);
		tx = x;
		ty = y;
	}

	// this = second applied after first
	public void ConcatAndCopyValues(FMatrix first, FMatrix second)
	{
		float na = second.a * first.a + second.c * first.b;
		float nb = second.b * first.a + second.d * first.b;
		float nc = second.a * first.c + second.c * first.d;
		float nd = second.b * first.c + second.d * first.d;
		float ntx = second.a * first.tx + second.c * first.ty + second.tx;
		float nty = second.b * first.tx + second.d * first.ty + second.ty;
		a = na;
		b = nb;
		c = nc;
		d = nd;
		tx = ntx;
		ty = nty;
	}

	public void InvertAndCopyValues(FMatrix m)
	{
		float det = m.a * m.d - m.b * m.c;
		if (det == 0)
		{
			a = 1;
			b = 0;
			c = 0;
			d = 1;
			tx = -m.tx;
			ty = -m.ty;
			return;
		}
		float na = m.d / det;
		float nb = -m.b / det;
		float nc = -m.c / det;
		float nd = m.a / det;
		float ntx = (m.c * m.ty - m.d * m.tx) / det;
		float nty = (m.b * m.tx - m.a * m.ty) / det;
		a = na;
		b = nb;
		c = nc;
		d = nd;
		tx = ntx;
		ty = nty;
	}

	public void CopyValues(FMatrix m)
	{
		a = m.a;
		b = m.b;
		c = m.c;
		d = m.d;
		tx = m.tx;
		ty = m.ty;
	}

	public Vector2 GetNewTransformedVector(Vector2 v)
	{
		return new Vector2(a * v.x + c * v.y + tx, b * v.x + d * v.y + ty);
	}

	/// <summary>
	/// Futile's own version takes the z to write as a third argument; this stub has no such
	/// argument and always writes z as 0.
	/// </summary>
	public void ApplyVector3FromLocalVector2(ref Vector3 output, Vector2 local)
	{
		output.x = a * local.x + c * local.y + tx;
		output.y = b * local.x + d * local.y + ty;
		output.z = 0;
	}
}
