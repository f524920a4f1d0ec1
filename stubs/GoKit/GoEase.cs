// Stand-in for GoKit's ease types and ease functions (Robert Penner's formulas with the (t, b, c, d) signature).
using System;

public enum GoEaseType
{
    Linear,
    SineIn,
    SineOut,
    SineInOut,
    QuadIn,
    QuadOut,
    QuadInOut,
    CubicInOut,
    QuartInOut,
    ExpoOut,
    BackIn,
    BackOut,
    BackInOut,
    ElasticIn,
    ElasticOut,
    BackEaseOut = BackOut,
    SinusoidalEaseIn = SineIn
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

public static class GoEaseQuadratic
{
    public static float EaseIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t + b;
    }

    public static float EaseOut(float t, float b, float c, float d)
    {
        t /= d;
        return -c * t * (t - 2) + b;
    }

    public static float EaseInOut(float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * t * t + b;
        }
        t -= 1;
        return -c / 2 * (t * (t - 2) - 1) + b;
    }
}

public static class GoEaseQuintic
{
    public static float EaseOut(float t, float b, float c, float d)
    {
        t = t / d - 1;
        return c * (t * t * t * t * t + 1) + b;
    }
}

public static class GoTweenUtils
{
    private const float cBackOvershoot = 1.70158f;

    public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
    {
        switch (easeType)
        {
            case GoEaseType.SineIn: return SineIn;
            case GoEaseType.SineOut: return SineOut;
            case GoEaseType.SineInOut: return SineInOut;
            case GoEaseType.QuadIn: return GoEaseQuadratic.EaseIn;
            case GoEaseType.QuadOut: return GoEaseQuadratic.EaseOut;
            case GoEaseType.QuadInOut: return GoEaseQuadratic.EaseInOut;
            case GoEaseType.CubicInOut: return CubicInOut;
            case GoEaseType.QuartInOut: return QuartInOut;
            case GoEaseType.ExpoOut: return ExpoOut;
            case GoEaseType.BackIn: return BackIn;
            case GoEaseType.BackOut: return BackOut;
            case GoEaseType.BackInOut: return BackInOut;
            case GoEaseType.ElasticIn: return ElasticIn;
            case GoEaseType.ElasticOut: return ElasticOut;
            default: return Linear;
        }
    }

    private static float Linear(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }

    private static float SineIn(float t, float b, float c, float d)
    {
        return -c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b;
    }

    private static float SineOut(float t, float b, float c, float d)
    {
        return c * (float)Math.Sin(t / d * (Math.PI / 2)) + b;
    }

    private static float SineInOut(float t, float b, float c, float d)
    {
        return -c / 2 * ((float)Math.Cos(Math.PI * t / d) - 1) + b;
    }

    private static float CubicInOut(float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * t * t * t + b;
        }
        t -= 2;
        return c / 2 * (t * t * t + 2) + b;
    }

    private static float QuartInOut(float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * t * t * t * t + b;
        }
        t -= 2;
        return -c / 2 * (t * t * t * t - 2) + b;
    }

    private static float ExpoOut(float t, float b, float c, float d)
    {
        if (t >= d)
        {
            return b + c;
        }
        return c * (1 - (float)Math.Pow(2, -10 * t / d)) + b;
    }

    private static float BackIn(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * ((cBackOvershoot + 1) * t - cBackOvershoot) + b;
    }

    private static float BackOut(float t, float b, float c, float d)
    {
        t = t / d - 1;
        return c * (t * t * ((cBackOvershoot + 1) * t + cBackOvershoot) + 1) + b;
    }

    private static float BackInOut(float t, float b, float c, float d)
    {
        float s = cBackOvershoot * 1.525f;
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * (t * t * ((s + 1) * t - s)) + b;
        }
        t -= 2;
        return c / 2 * (t * t * ((s + 1) * t + s) + 2) + b;
    }

    private static float ElasticIn(float t, float b, float c, float d)
    {
        if (t <= 0)
        {
            return b;
        }
        t /= d;
        if (t >= 1)
        {
            return b + c;
        }
        float p = d * 0.3f;
        t -= 1;
        return -(c * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t * d - p / 4) * (2 * Math.PI) / p)) + b;
    }

    private static float ElasticOut(float t, float b, float c, float d)
    {
        if (t <= 0)
        {
            return b;
        }
        t /= d;
        if (t >= 1)
        {
            return b + c;
        }
        float p = d * 0.3f;
        return c * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - p / 4) * (2 * Math.PI) / p) + c + b;
    }
}
