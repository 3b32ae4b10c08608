/// <summary>The running gameplay clock as the players read it, and the lights notifier of the controllers.</summary>
public static class ControllerLights
{
    public static readonly LightNotifier ChangeNotifier = new LightNotifier();

    public static double SongTime => GameManager.Instance.SongTime;
    public static uint SongTick => GameManager.Instance.CurrentTick;
    public static float FrameTime => GameManager.Instance.DeltaTime;
    public static bool IsPaused => GameManager.Instance.IsPaused;
    public static bool IsStarPowerActive => GameManager.Instance.IsStarPowerActive;

    /// <summary>Sustain ticks at or below which a sustain counts as finished.</summary>
    public static int SustainThreshold => (int)(GameManager.Instance.Chart.Resolution / 3f);

    /// <summary>Turns the sustain ticks held since the last call into points, 25 a beat as the base score counts them: the
    /// points of the ticks that were left of the sustain, less those of the ticks left now. Nothing is left over to carry.</summary>
    public static int ConvertSustainTicks(ref int ticks, int ticksLeft)
    {
        int resolution = (int)GameManager.Instance.Chart.Resolution;
        int points = PointsOf(ticks + ticksLeft, resolution) - PointsOf(ticksLeft, resolution);
        ticks = 0;
        return points;
    }

    /// <summary>Sustain ticks in points, a part point counted whole.</summary>
    static int PointsOf(int ticks, int resolution) => (ticks * 25 + resolution - 1) / resolution;

    /// <summary>Star power gained by whammy in this frame.</summary>
    public static float GetStarPowerGain() => GameManager.Instance.GetStarPowerDrain();
}

/// <summary>Keeps what the players last sent to the controllers' lights.</summary>
public class LightNotifier
{
    public readonly float[] FretLightLevels = new float[6];
    public int redSideRow;
    public int redFlippedSideRow;

    public void OnNoteHit(BasePlayer player, Note note, ushort mask)
    {
        ColorConverter.NoteCursor cursor = ColorConverter.FromMask(mask);
        while (cursor.MoveNext())
            if (cursor.Index < FretLightLevels.Length) FretLightLevels[cursor.Index] = 0f;
    }

    public void SetFretLights(BasePlayer player, Note note, byte mask)
    {
    }

    public void SetStrumLights(BasePlayer player, Note note, byte mask)
    {
    }

    public void ChangeMaterialByID(int channel, float value)
    {
    }
}

public static class ChannelMapper
{
    /// <summary>The sustain shader channel of a lane: mirrored for the second star power side.</summary>
    public static int GetStarPowerSideForNumber(int lane, int starPowerType) => starPowerType == 0 ? lane : 5 - lane;
}
