using CHNet.Core;
using CHNet.Server;

public class PlayerNetworkData : ChartObject
{
    public bool GetIsActive()
    {
        return this.isActive;
    }

    public float PosY
    {
        get
        {
            return this.posY;
        }
        set
        {
            this.posY = value;
        }
    }

    public float PosX
    {
        get
        {
            return this.posX;
        }
        set
        {
            this.posX = value;
        }
    }

    public ushort Id
    {
        get
        {
            return this.profile.FretMask;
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

    public uint Sequence
    {
        get
        {
            return this.sequence;
        }
        set
        {
            this.sequence = value;
        }
    }

    public int SlotIndex
    {
        get
        {
            return this.slotIndex;
        }
        set
        {
            this.slotIndex = value;
        }
    }

    public PlayerNetworkData()
    {
    }

    private float posX;

    private float posY;

    public Note profile;

    private uint sequence;

    private int slotIndex;

    private bool isActive;
}
