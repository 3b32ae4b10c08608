/*
 * Holds a timed chart span: its start and length in seconds and in ticks, an active flag, and the
 * note that triggers it. The properties are plain wrappers over private fields. The Id is taken
 * from the activation note's fret mask.
 */
using CHNet.Core;
using CHNet.Server;

public class PlayerNetworkData : ChartObject
{
    /// <summary>
    /// Returns the same flag as the IsActive getter.
    /// </summary>
    public bool GetIsActive()
    {
        return this.isActive;
    }

    public float TimeLength
    {
        get
        {
            return this.timeLength;
        }
        set
        {
            this.timeLength = value;
        }
    }

    public float StartTime
    {
        get
        {
            return this.startTime;
        }
        set
        {
            this.startTime = value;
        }
    }

    public ushort Id
    {
        get
        {
            // Reads ActivationNote, so that field must be assigned before Id is used, and two
            // spans whose notes share a fret mask report the same Id.
            return this.ActivationNote.FretMask;
        }
    }

    public bool IsActive
    {
        get
        {
            return this.isActive;
        }
        set
        {
            this.isActive = value;
        }
    }

    public uint StartTick
    {
        get
        {
            return this.startTick;
        }
        set
        {
            this.startTick = value;
        }
    }

    public int TickLength
    {
        get
        {
            return this.tickLength;
        }
        set
        {
            this.tickLength = value;
        }
    }

    public PlayerNetworkData()
    {
    }

    private float startTime;

    private float timeLength;

    public Note ActivationNote;

    private uint startTick;

    private int tickLength;

    private bool isActive;
}
