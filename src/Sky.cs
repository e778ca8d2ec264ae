using System;
using UnityEngine;

/// <summary>
/// The world's day and night clock and the colours it gives the sky gradient, the fog and the
/// block light. mMSec is world time in seconds; one game day lasts DayLength seconds, so a game
/// minute passes every real second, and world time 0 is StartHour in the morning.
/// </summary>
public class Sky
{
    public const float DayLength = 1440.0f;
    public const float StartHour = 8.0f;

    public double mMSec;
    public int Hour;
    public int Min;

    public Color mColorUpperSky;
    public Color mColorLowerSky;
    public Color mColorAtmosphere;
    public Color mColorLight;

    static readonly Color sDayUpperSky = new Color(0.25f, 0.45f, 0.85f);
    static readonly Color sDayLowerSky = new Color(0.6f, 0.75f, 0.95f);
    static readonly Color sDayAtmosphere = new Color(0.75f, 0.85f, 1.0f);
    static readonly Color sDayLight = new Color(1.0f, 1.0f, 1.0f);
    static readonly Color sNightUpperSky = new Color(0.01f, 0.01f, 0.05f);
    static readonly Color sNightLowerSky = new Color(0.03f, 0.03f, 0.1f);
    static readonly Color sNightAtmosphere = new Color(0.05f, 0.05f, 0.12f);
    static readonly Color sNightLight = new Color(0.25f, 0.25f, 0.4f);

    public Sky()
    {
        UpdateSky(0, Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// Advances the clock by msec seconds and recomputes the colours; 0 only recomputes them.
    /// </summary>
    public void UpdateSky(float msec, Vector3 viewPos, Vector3 viewDir)
    {
        mMSec += msec;

        double hours = (StartHour + mMSec / DayLength * 24.0) % 24.0;
        if (hours < 0)
            hours += 24.0;
        Hour = (int)hours;
        Min = (int)((hours - Hour) * 60.0);

        // The sun is highest at noon (1) and lowest at midnight (-1); daylight fades in and out
        // while the sun is near the horizon, around six in the morning and the evening.
        float sun = -(float)Math.Cos(hours / 24.0 * 2.0 * Math.PI);
        float day = Mathf.Clamp01(sun * 2.0f + 0.5f);

        mColorUpperSky = Color.Lerp(sNightUpperSky, sDayUpperSky, day);
        mColorLowerSky = Color.Lerp(sNightLowerSky, sDayLowerSky, day);
        mColorAtmosphere = Color.Lerp(sNightAtmosphere, sDayAtmosphere, day);
        mColorLight = Color.Lerp(sNightLight, sDayLight, day);
    }
}
