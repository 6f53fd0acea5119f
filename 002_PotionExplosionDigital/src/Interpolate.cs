/*
 * Each public method maps value through a curve and scales it onto the span from start to end;
 * Clerp alone works on angles instead. The private curves take t from 0 to 1 and give 0 at 0 and 1
 * at 1, so every eased result begins at start and lands on end. easeOut and easeInOut build their
 * curves from the same in-curve by mirroring it. Values outside 0 to 1 go straight to the curve,
 * except in Spring, which clamps them.
 */
using System;

/// <summary>
/// Easing curves as Interpolation functions: value runs from 0 to 1 and the result from start to
/// end. The "in" curves start slowly, the "out" curves end slowly, "in-out" do both, each half
/// being the "in" curve scaled to half the way.
/// </summary>
public static class Interpolate
{
	const float HalfPi = (float)(Math.PI / 2);

	static float ease(float start, float end, float value, Func<float, float> curve)
	{
		return start + (end - start) * curve(value);
	}

	static float easeOut(float start, float end, float value, Func<float, float> inCurve)
	{
		// Mirrors the in-curve in both axes: for quad at value 0.5 the curve gives 1 - 0.5² =
		// 0.75, so 0 to 10 yields 7.5.
		return ease(start, end, value, t => 1f - inCurve(1f - t));
	}

	static float easeInOut(float start, float end, float value, Func<float, float> inCurve)
	{
		// Both halves meet at 0.5, where the first gives inCurve(1)/2 and the second 1 -
		// inCurve(1)/2. For quad, value 0.25 gives 0.125 and value 0.75 gives 0.875.
		return ease(start, end, value, t => t < 0.5f ? inCurve(2f * t) / 2f : 1f - inCurve(2f - 2f * t) / 2f);
	}

	static float pow(float t, int n) { return (float)Math.Pow(t, n); }
	static float sine(float t) { return 1f - (float)Math.Cos(t * HalfPi); }
	/// <summary>
	/// Without the guard, t = 0 would give 2^-10 rather than 0, so the curve would not start
	/// exactly at start.
	/// </summary>
	static float expo(float t) { return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1)); }
	static float circ(float t) { return 1f - (float)Math.Sqrt(1f - t * t); }
	/// <summary>
	/// Dips below 0 before rising: at t = 0.5 it gives about -0.088, so EaseInBack first moves away
	/// from end.
	/// </summary>
	static float back(float t) { return t * t * (2.70158f * t - 1.70158f); }
	static float bounce(float t) { return 1f - bounceOut(1f - t); }
	static float elastic(float t) { return t == 0f || t == 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075f) * 2 * Math.PI / 0.3f)); }

	/// <summary>
	/// Four parabolas with the factor 2.75²; each reaches 1 at the end of its span, the first at t
	/// = 1/2.75, and the later ones bottom out at 0.75, 0.9375 and 0.984375, giving smaller and
	/// smaller bounces.
	/// </summary>
	static float bounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}

	public static float Linear(float start, float end, float value) { return ease(start, end, value, t => t); }

	/// <summary>Interpolates angles in degrees along the shorter way round.</summary>
	public static float Clerp(float start, float end, float value)
	{
		// The +540 and the second modulo bring the difference into -180 to 180 whatever the sign
		// of the remainder: start 350 and end 10 give 20, so the result runs from 350 to 370
		// rather than down by 340, and is not wrapped back into 0 to 360.
		float diff = ((end - start) % 360f + 540f) % 360f - 180f;
		return start + diff * value;
	}

	/// <summary>Overshoots the end and settles on it, like a spring.</summary>
	public static float Spring(float start, float end, float value)
	{
		return ease(start, end, value, t => {
			// Clamped, so this curve holds at start below 0 and at end above 1; at t = 1 the sine
			// term vanishes and the factor is 1.
			t = Math.Max(0f, Math.Min(1f, t));
			return (float)((Math.Sin(t * Math.PI * (0.2f + 2.5f * t * t * t)) * Math.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t)));
		});
	}

	public static float EaseInQuad(float s, float e, float v) { return ease(s, e, v, t => pow(t, 2)); }
	public static float EaseOutQuad(float s, float e, float v) { return easeOut(s, e, v, t => pow(t, 2)); }
	public static float EaseInOutQuad(float s, float e, float v) { return easeInOut(s, e, v, t => pow(t, 2)); }
	public static float EaseInCubic(float s, float e, float v) { return ease(s, e, v, t => pow(t, 3)); }
	public static float EaseOutCubic(float s, float e, float v) { return easeOut(s, e, v, t => pow(t, 3)); }
	public static float EaseInOutCubic(float s, float e, float v) { return easeInOut(s, e, v, t => pow(t, 3)); }
	public static float EaseInQuart(float s, float e, float v) { return ease(s, e, v, t => pow(t, 4)); }
	public static float EaseOutQuart(float s, float e, float v) { return easeOut(s, e, v, t => pow(t, 4)); }
	public static float EaseInOutQuart(float s, float e, float v) { return easeInOut(s, e, v, t => pow(t, 4)); }
	public static float EaseInQuint(float s, float e, float v) { return ease(s, e, v, t => pow(t, 5)); }
	public static float EaseOutQuint(float s, float e, float v) { return easeOut(s, e, v, t => pow(t, 5)); }
	public static float EaseInOutQuint(float s, float e, float v) { return easeInOut(s, e, v, t => pow(t, 5)); }
	public static float EaseInSine(float s, float e, float v) { return ease(s, e, v, sine); }
	public static float EaseOutSine(float s, float e, float v) { return easeOut(s, e, v, sine); }
	public static float EaseInOutSine(float s, float e, float v) { return easeInOut(s, e, v, sine); }
	public static float EaseInExpo(float s, float e, float v) { return ease(s, e, v, expo); }
	public static float EaseOutExpo(float s, float e, float v) { return easeOut(s, e, v, expo); }
	public static float EaseInOutExpo(float s, float e, float v) { return easeInOut(s, e, v, expo); }
	public static float EaseInCirc(float s, float e, float v) { return ease(s, e, v, circ); }
	public static float EaseOutCirc(float s, float e, float v) { return easeOut(s, e, v, circ); }
	public static float EaseInOutCirc(float s, float e, float v) { return easeInOut(s, e, v, circ); }
	public static float EaseInBounce(float s, float e, float v) { return ease(s, e, v, bounce); }
	public static float EaseOutBounce(float s, float e, float v) { return easeOut(s, e, v, bounce); }
	public static float EaseInOutBounce(float s, float e, float v) { return easeInOut(s, e, v, bounce); }
	public static float EaseInBack(float s, float e, float v) { return ease(s, e, v, back); }
	public static float EaseOutBack(float s, float e, float v) { return easeOut(s, e, v, back); }
	public static float EaseInOutBack(float s, float e, float v) { return easeInOut(s, e, v, back); }
	public static float EaseInElastic(float s, float e, float v) { return ease(s, e, v, elastic); }
	public static float EaseOutElastic(float s, float e, float v) { return easeOut(s, e, v, elastic); }
	public static float EaseInOutElastic(float s, float e, float v) { return easeInOut(s, e, v, elastic); }
}
