// Stand-in for the Interpolate easing plug-in: EaseType and Ease, which gives an easing function
// of start, distance, elapsed time and duration.
using System;

public static class Interpolate
{
	public enum EaseType
	{
		Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic,
		EaseInQuart, EaseOutQuart, EaseInOutQuart, EaseInQuint, EaseOutQuint, EaseInOutQuint,
		EaseInSine, EaseOutSine, EaseInOutSine, EaseInExpo, EaseOutExpo, EaseInOutExpo,
		EaseInCirc, EaseOutCirc, EaseInOutCirc
	}

	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type)
	{
		Func<double, double> curve = Curve(type);
		return (start, distance, elapsedTime, duration) =>
		{
			double t = duration <= 0 ? 1 : Math.Max(0, Math.Min(1, elapsedTime / duration));
			return start + distance * (float)curve(t);
		};
	}

	// Each curve maps progress 0..1 to 0..1; the power curves come in, out and in-out forms.
	static Func<double, double> Curve(EaseType type)
	{
		int kind = ((int)type - 1) % 3;
		Func<double, double> easeIn;
		switch (type)
		{
			case EaseType.Linear: return t => t;
			case EaseType.EaseInSine: case EaseType.EaseOutSine: case EaseType.EaseInOutSine:
				easeIn = t => 1 - Math.Cos(t * Math.PI / 2);
				break;
			case EaseType.EaseInExpo: case EaseType.EaseOutExpo: case EaseType.EaseInOutExpo:
				easeIn = t => t == 0 ? 0 : Math.Pow(2, 10 * (t - 1));
				break;
			case EaseType.EaseInCirc: case EaseType.EaseOutCirc: case EaseType.EaseInOutCirc:
				easeIn = t => 1 - Math.Sqrt(1 - t * t);
				break;
			default:
				int power = 2 + ((int)type - 1) / 3;
				easeIn = t => Math.Pow(t, power);
				break;
		}
		if (kind == 0) return easeIn;
		if (kind == 1) return t => 1 - easeIn(1 - t);
		return t => t < 0.5 ? easeIn(2 * t) / 2 : 1 - easeIn(2 - 2 * t) / 2;
	}
}
