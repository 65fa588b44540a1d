/*
 * Small enums describing a pad's slot, model, link type, battery level and connection state,
 * together with query and polling codes.
 */
namespace ZALRAZO.Unity.XR.Cave
{
    public enum DsMatch
    {
        None,
        Global,
        Pad,
        Mac
    }

    public enum DsModel : byte
    {
        None,
        DS3,
        DS4
    }

    /// <summary>
    /// Pad to Connection take the implicit values 0 to 3. Model and Address are pinned to 89 and 90
    /// explicitly.
    /// </summary>
    public enum DsOffset
    {
        Pad,
        State,
        Battery,
        Connection,
        Model = 89,
        Address = 90
    }

    /// <summary>
    /// Stored as a byte, with None set to 0xFF so that 0 stays free for slot One. Id1 and Id2 are
    /// aliases of One and Two, not extra slots.
    /// </summary>
    public enum DsPadId : byte
    {
        None = 0xFF,
        One = 0x00,
        Two,
        Three,
        Four,
        All,
        Id1 = One,
        Id2 = Two,
    }

    public enum PollState
    {
        Start,
        Running,
        Stop
    }

    public enum DsQuery
    {
        Status = 0,
        Rumble = 1,
        StatusData = 2,
        ConfigRead = 3,
        ConfigWrite = 4,
        PadPromote = 5,
        ProfileList = 6,
        SaveActiveProfile = 7,
        GetXML = 8,
        SetXML = 9,
        PadDetail = 10
    }

    public enum DsState
    {
        Disconnected,
        Reserved,
        Connected
    }

    public enum DsConnection
    {
        None,
        USB,
        BTH
    }

    /// <summary>
    /// Levels None to Full run from 0 to 5. Charging and Charged sit at 0xEE and 0xEF, so a numeric
    /// range check such as level &lt;= Full excludes them. Dying and the Fully* names are aliases.
    /// </summary>
    public enum DsBattery : byte
    {
        None,
        Dieing,
        Low,
        Medium,
        High,
        Full,
        Charging= 0xEE,
        Charged = 0xEF,
        Dying = Dieing,
        FullyCharged = Charged,
        FullyCharging = Charging,
    }
}
