/*
 * Typed messages for the lobby connection, each pairing an opcode with a body written and read
 * through LiteNetLib's NetDataWriter and NetDataReader. Every Deserialize reads its fields in
 * exactly the order and width its Serialize writes them, since the byte stream carries no field
 * names; changing one side alone misaligns every later field. Song hashes go through the shared
 * PutHash and GetHash helpers as raw fixed-length bytes, while ProfileMessage carries the profile
 * as a nested, length-prefixed byte blob. SongBatchReader and PlayerState also hold local state: a
 * read cursor over received flags, and the last values sent.
 */
using LiteNetLib.Utils;
using StrikeCore;

/// <summary>A message between the game and the lobby server, sent after its opcode byte.</summary>
public abstract class NetMessage : INetSerializable
{
    public abstract ServerOpcode Opcode { get; }
    public abstract void Serialize(NetDataWriter writer);
    public abstract void Deserialize(NetDataReader reader);

    /// <summary>
    /// Writes the hash's bytes with no length prefix. GetHash reads back exactly the length of a
    /// fresh SongHash's buffer, so both ends rely on that fixed size.
    /// </summary>
    protected static void PutHash(NetDataWriter writer, SongHash hash) => writer.Put(hash.Bytes);
    protected static SongHash GetHash(NetDataReader reader)
    {
        var hash = new SongHash();
        reader.GetBytes(hash.Bytes, hash.Bytes.Length);
        return hash;
    }
}

public class StatusMessage : NetMessage
{
    public GameStateType State;
    public override ServerOpcode Opcode => ServerOpcode.StatusUpdate;
    public override void Serialize(NetDataWriter writer) => writer.Put((byte)State);
    public override void Deserialize(NetDataReader reader) => State = (GameStateType)reader.GetByte();
}

public class GameModeMessage : NetMessage
{
    public GameMode GameMode;
    public override ServerOpcode Opcode => ServerOpcode.GameMode;
    public override void Serialize(NetDataWriter writer) => writer.Put((byte)GameMode);
    public override void Deserialize(NetDataReader reader) => GameMode = (GameMode)reader.GetByte();
}

/// <summary>A player's profile as the other players see it.</summary>
public class ProfileMessage : NetMessage
{
    public int PlayerIndex;
    public bool IsPartialUpdate;
    /// <summary>
    /// Starts empty rather than null, so Serialize has something to write before a profile is set.
    /// </summary>
    public byte[] Data = new byte[0];
    public override ServerOpcode Opcode => ServerOpcode.ProfileUpdate;

    public void SetProfile(NetPlayerProfile profile)
    {
        // SetProfile and SetBroadcastProfile encode the profile the same way and differ only in
        // the IsPartialUpdate flag sent alongside.
        IsPartialUpdate = false;
        Data = Encode(profile);
    }

    public void SetBroadcastProfile(NetPlayerProfile profile)
    {
        IsPartialUpdate = true;
        Data = Encode(profile);
    }

    /// <summary>
    /// Layout: the name string, then seven settings values. ReadSettings reads them back with
    /// GetInt in this order, so each value written here has to be a 4-byte int for the two sides to
    /// line up.
    /// </summary>
    static byte[] Encode(NetPlayerProfile profile)
    {
        var writer = new NetDataWriter();
        writer.Put(profile.playerName.CurrentValue);
        writer.Put(profile.instrumentSetting.CurrentValue);
        writer.Put(profile.difficulty.CurrentValue);
        writer.Put(profile.modifiers.CurrentValue);
        writer.Put(profile.isBot.CurrentValue);
        writer.Put(profile.noteSpeed.CurrentValue);
        writer.Put(profile.highwayLength.CurrentValue);
        writer.Put(profile.controllerType.CurrentValue);
        // CopyData returns only the bytes written, as a new array.
        return writer.CopyData();
    }

    /// <summary>Applies the game settings of the profile; the name stays unless the whole profile is read.</summary>
    public void UpdateProfile(NetPlayerProfile profile)
    {
        var reader = new NetDataReader(Data);
        // The name is read and dropped only to move the reader past it to the settings.
        reader.GetString();
        ReadSettings(profile, reader);
    }

    public void ReadProfile(NetPlayerProfile profile, bool applySettings)
    {
        var reader = new NetDataReader(Data);
        profile.playerName.CurrentValue = reader.GetString();
        // The name is always taken; the seven settings are taken only when applySettings is true.
        if (applySettings) ReadSettings(profile, reader);
    }

    static void ReadSettings(NetPlayerProfile profile, NetDataReader reader)
    {
        profile.instrumentSetting.CurrentValue = reader.GetInt();
        profile.difficulty.CurrentValue = reader.GetInt();
        profile.modifiers.CurrentValue = reader.GetInt();
        profile.isBot.CurrentValue = reader.GetInt();
        profile.noteSpeed.CurrentValue = reader.GetInt();
        profile.highwayLength.CurrentValue = reader.GetInt();
        profile.controllerType.CurrentValue = reader.GetInt();
    }

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(PlayerIndex);
        writer.Put(IsPartialUpdate);
        // The blob is length-prefixed so the receiver knows where it ends, and GetBytesWithLength
        // reads that length back first.
        writer.PutBytesWithLength(Data);
    }

    public override void Deserialize(NetDataReader reader)
    {
        PlayerIndex = reader.GetInt();
        IsPartialUpdate = reader.GetBool();
        Data = reader.GetBytesWithLength();
    }
}

public class GameStateMessage : NetMessage
{
    public int PlayerIndex;
    public int HostIndex;
    public GameMode GameMode;
    public int TickRate;
    public override ServerOpcode Opcode => ServerOpcode.GameState;

    /// <summary>
    /// The body is 13 bytes: two 4-byte ints, the mode as one byte, and the tick rate as a 4-byte
    /// int.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(PlayerIndex);
        writer.Put(HostIndex);
        writer.Put((byte)GameMode);
        writer.Put(TickRate);
    }

    public override void Deserialize(NetDataReader reader)
    {
        PlayerIndex = reader.GetInt();
        HostIndex = reader.GetInt();
        GameMode = (GameMode)reader.GetByte();
        TickRate = reader.GetInt();
    }
}

public class PeerDisconnectMessage : NetMessage
{
    public int PlayerIndex;
    public override ServerOpcode Opcode => ServerOpcode.PeerDisconnected;
    public override void Serialize(NetDataWriter writer) => writer.Put(PlayerIndex);
    public override void Deserialize(NetDataReader reader) => PlayerIndex = reader.GetInt();
}

public class ConnectedCountMessage : NetMessage
{
    public int ConnectedCount;
    public override ServerOpcode Opcode => ServerOpcode.ConnectedCount;
    public override void Serialize(NetDataWriter writer) => writer.Put(ConnectedCount);
    public override void Deserialize(NetDataReader reader) => ConnectedCount = reader.GetInt();
}

public class HostChangeMessage : NetMessage
{
    public int HostIndex;
    public override ServerOpcode Opcode => ServerOpcode.HostChanged;
    public override void Serialize(NetDataWriter writer) => writer.Put(HostIndex);
    public override void Deserialize(NetDataReader reader) => HostIndex = reader.GetInt();
}

public class PlayerTextMessage : NetMessage
{
    public int PlayerIndex;
    /// <summary>
    /// Defaults to an empty string so a message built without text still writes a string.
    /// </summary>
    public string Text = "";
    public override ServerOpcode Opcode => ServerOpcode.Chat;

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(PlayerIndex);
        writer.Put(Text);
    }

    public override void Deserialize(NetDataReader reader)
    {
        PlayerIndex = reader.GetInt();
        Text = reader.GetString();
    }
}

public class GameSettingsMessage : NetMessage
{
    /// <summary>
    /// SongSpeed travels as a 2-byte ushort and defaults to 100; LobbySettings.Apply copies it into
    /// an int.
    /// </summary>
    public ushort SongSpeed = 100;
    public int NoteSpeed;
    public Modifier Modifiers;
    public byte Difficulty;
    public bool NoFail;
    public bool DrumFills;
    public bool StarPowerEnabled;
    public override ServerOpcode Opcode => ServerOpcode.GameSettings;

    /// <summary>
    /// The body is 14 bytes: 2 for the speed, 4 for the note speed, 4 for the modifiers, 1 for the
    /// difficulty and 1 for each bool.
    /// </summary>
    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(SongSpeed);
        writer.Put(NoteSpeed);
        // The enum's numeric value is sent as an int, and Deserialize casts it back to Modifier.
        writer.Put((int)Modifiers);
        // Difficulty is a plain byte here; LobbySettings.Apply casts it to
        // ChartData.DifficultyLevel.
        writer.Put(Difficulty);
        writer.Put(NoFail);
        writer.Put(DrumFills);
        writer.Put(StarPowerEnabled);
    }

    public override void Deserialize(NetDataReader reader)
    {
        SongSpeed = reader.GetUShort();
        NoteSpeed = reader.GetInt();
        Modifiers = (Modifier)reader.GetInt();
        Difficulty = reader.GetByte();
        NoFail = reader.GetBool();
        DrumFills = reader.GetBool();
        StarPowerEnabled = reader.GetBool();
    }
}

public class PlayerListMessage : NetMessage
{
    /// <summary>
    /// Four slots by default, as many as Protocol.MaxPlayers. PutArray also sends the length, so
    /// the received array takes whatever length the sender used.
    /// </summary>
    public short[] SlotIdentifiers = new short[4];
    public override ServerOpcode Opcode => ServerOpcode.PlayerList;
    public override void Serialize(NetDataWriter writer) => writer.PutArray(SlotIdentifiers);
    public override void Deserialize(NetDataReader reader) => SlotIdentifiers = reader.GetShortArray();
}

public class RequestPlayersMessage : NetMessage
{
    public override ServerOpcode Opcode => ServerOpcode.RequestPlayers;
    /// <summary>
    /// There is no body: the opcode alone is the request.
    /// </summary>
    public override void Serialize(NetDataWriter writer) { }
    public override void Deserialize(NetDataReader reader) { }
}

public class LeaveRequestMessage : NetMessage
{
    public override ServerOpcode Opcode => ServerOpcode.LeaveRequest;
    public override void Serialize(NetDataWriter writer) { }
    public override void Deserialize(NetDataReader reader) { }
}

public class ClientCommandPacket : NetMessage
{
    public int PlayerIndex;
    public override ServerOpcode Opcode => ServerOpcode.ClientCommand;
    public override void Serialize(NetDataWriter writer) => writer.Put(PlayerIndex);
    public override void Deserialize(NetDataReader reader) => PlayerIndex = reader.GetInt();
}

public class PlayerStatus : NetMessage
{
    public byte ReadyState;
    public int Slot;
    public int Ping;
    public override ServerOpcode Opcode => ServerOpcode.PING;

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(ReadyState);
        writer.Put(Slot);
        writer.Put(Ping);
    }

    public override void Deserialize(NetDataReader reader)
    {
        ReadyState = reader.GetByte();
        Slot = reader.GetInt();
        Ping = reader.GetInt();
    }
}

public class SongInfoPacket : NetMessage
{
    public SongHash Song;
    public int SongCount;
    public override ServerOpcode Opcode => ServerOpcode.SongInfo;

    public override void Serialize(NetDataWriter writer)
    {
        // A presence flag comes first and the hash only when there is one. A null song costs 5
        // bytes: the false flag and the 4-byte count.
        writer.Put(Song != null);
        if (Song != null) PutHash(writer, Song);
        writer.Put(SongCount);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Song = reader.GetBool() ? GetHash(reader) : null;
        SongCount = reader.GetInt();
    }
}

public class SongChunkPacket : NetMessage
{
    public byte Count;
    public SongHash[] Hashes = new SongHash[0];
    public override ServerOpcode Opcode => ServerOpcode.SongChunk;

    public override void Serialize(NetDataWriter writer)
    {
        // Count is written as a byte and Deserialize reads that many hashes, so Count must equal
        // Hashes.Length and stay at most 255.
        writer.Put(Count);
        foreach (SongHash hash in Hashes) PutHash(writer, hash);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Count = reader.GetByte();
        // The array is sized from the received count before the hashes are read.
        Hashes = new SongHash[Count];
        for (int i = 0; i < Count; i++) Hashes[i] = GetHash(reader);
    }
}

/// <summary>Which of a run of the library's songs the server has, one flag a song.</summary>
public class SongBatchReader : NetMessage
{
    bool[] flags = new bool[0];
    /// <summary>
    /// Index of the next flag ReadBool returns; Rewind sets it back to the first.
    /// </summary>
    int position;
    public int Count => flags.Length;
    public override ServerOpcode Opcode => ServerOpcode.SongCheck;

    public void SetFlags(bool[] values) => flags = values;
    public void Rewind() => position = 0;
    /// <summary>
    /// Returns the flags in order and advances; reading past Count throws IndexOutOfRangeException.
    /// </summary>
    public bool ReadBool() => flags[position++];
    public override void Serialize(NetDataWriter writer) => writer.PutArray(flags);
    public override void Deserialize(NetDataReader reader) => flags = reader.GetBoolArray();
}

/// <summary>A solo update of a player: percent, whether it ended, notes hit and total, end time.</summary>
public class GameplayUpdatePacket : NetMessage
{
    public byte PlayerIndex;
    public byte UpdateType;
    public bool Flag;
    public int Value;
    public int SecondValue;
    public float FloatValue;
    public override ServerOpcode Opcode => ServerOpcode.GameplayUpdate;

    /// <summary>
    /// Percent reuses the UpdateType byte, so it can range from 0 to 255.
    /// </summary>
    public int Percent => UpdateType;
    public bool SoloFinished => Flag;
    public int NotesHit => Value;
    public int NoteTotal => SecondValue;
    public float SoloEndTime => FloatValue;

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(PlayerIndex);
        writer.Put(UpdateType);
        writer.Put(Flag);
        writer.Put(Value);
        writer.Put(SecondValue);
        writer.Put(FloatValue);
    }

    public override void Deserialize(NetDataReader reader)
    {
        PlayerIndex = reader.GetByte();
        UpdateType = reader.GetByte();
        Flag = reader.GetBool();
        Value = reader.GetInt();
        SecondValue = reader.GetInt();
        FloatValue = reader.GetFloat();
    }
}

/// <summary>A player's combo, score, star power and whammy, sent while a song plays.</summary>
public class PlayerState : NetMessage
{
    public byte PlayerIndex;
    public int Combo;
    public int Score;
    public float StarPower;
    public float StrumAxis;
    (int, int, float, float) lastSent;
    public override ServerOpcode Opcode => ServerOpcode.PlayerState;

    /// <summary>
    /// An exact comparison against the values last serialized. lastSent starts as (0, 0, 0, 0), so
    /// a fresh state with all fields zero reports no change until one of them moves.
    /// </summary>
    public bool HasChanged() => lastSent != (Combo, Score, StarPower, StrumAxis);

    public override void Serialize(NetDataWriter writer)
    {
        // Because the values are recorded as they are written, HasChanged stays false until Combo,
        // Score, StarPower or StrumAxis changes again; Deserialize leaves lastSent alone.
        lastSent = (Combo, Score, StarPower, StrumAxis);
        writer.Put(PlayerIndex);
        writer.Put(Combo);
        writer.Put(Score);
        writer.Put(StarPower);
        writer.Put(StrumAxis);
    }

    public override void Deserialize(NetDataReader reader)
    {
        PlayerIndex = reader.GetByte();
        Combo = reader.GetInt();
        Score = reader.GetInt();
        StarPower = reader.GetFloat();
        StrumAxis = reader.GetFloat();
    }
}

/// <summary>A player's results at the end of a song.</summary>
public class PlayerSlot : NetMessage
{
    public byte playerIndex;
    /// <summary>
    /// Starts with a fresh PlayerStats so Serialize has fields to read before any results arrive.
    /// </summary>
    public PlayerStats stats = new PlayerStats();
    public override ServerOpcode Opcode => ServerOpcode.PlayerSlot;

    public override void Serialize(NetDataWriter writer)
    {
        writer.Put(playerIndex);
        writer.Put(stats.score);
        writer.Put(stats.soloScore);
        writer.Put(stats.combo);
        writer.Put(stats.notesHit);
        writer.Put(stats.totalNotes);
        writer.Put(stats.starPowersHit);
        writer.Put(stats.overstrums);
    }

    public override void Deserialize(NetDataReader reader)
    {
        playerIndex = reader.GetByte();
        // Object initializers evaluate in written order, so the seven GetInt calls match the order
        // Serialize puts the stats in.
        stats = new PlayerStats
        {
            score = reader.GetInt(),
            soloScore = reader.GetInt(),
            combo = reader.GetInt(),
            notesHit = reader.GetInt(),
            totalNotes = reader.GetInt(),
            starPowersHit = reader.GetInt(),
            overstrums = reader.GetInt()
        };
    }
}

public class SpawnPacket : NetMessage
{
    public byte PlayerIndex;
    public override ServerOpcode Opcode => ServerOpcode.Spawn;
    public override void Serialize(NetDataWriter writer) => writer.Put(PlayerIndex);
    public override void Deserialize(NetDataReader reader) => PlayerIndex = reader.GetByte();
}

public class SetlistState : NetMessage
{
    public bool IsReady;
    public override ServerOpcode Opcode => ServerOpcode.SETLIST_STATE;
    public override void Serialize(NetDataWriter writer) => writer.Put(IsReady);
    public override void Deserialize(NetDataReader reader) => IsReady = reader.GetBool();
}

public class SongRequest : NetMessage
{
    /// <summary>
    /// Starts with a fresh hash, so Serialize always has bytes to write; unlike SongInfoPacket,
    /// this body has no presence flag.
    /// </summary>
    public SongHash Checksum = new SongHash();
    public byte PlayerIndex;
    public ushort SongSpeed;
    public override ServerOpcode Opcode => ServerOpcode.SONG_REQUEST;

    public override void Serialize(NetDataWriter writer)
    {
        PutHash(writer, Checksum);
        writer.Put(PlayerIndex);
        // The body is the raw hash, then a 1-byte player index, then the speed as a 2-byte ushort.
        writer.Put(SongSpeed);
    }

    public override void Deserialize(NetDataReader reader)
    {
        Checksum = GetHash(reader);
        PlayerIndex = reader.GetByte();
        SongSpeed = reader.GetUShort();
    }
}
