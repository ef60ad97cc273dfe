using Microsoft.EntityFrameworkCore;

namespace EvteRel.IBL.DAL.StoredProcedures
{
    /// <summary>
    /// A row of sp_get_synagogues.
    /// </summary>
    [Keyless]
    public class SpGetSynagogues
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// A row of sp_get_activities.
    /// </summary>
    [Keyless]
    public class SpGetActivities
    {
        public int Id { get; set; }
        public string Synagogue_Name { get; set; } = "";
        public TimeSpan? Start_Time { get; set; }
    }

    /// <summary>
    /// A row of sp_getSynagogue_activities_inner and of sp_activity.
    /// </summary>
    [Keyless]
    public class SpGetSynagogueActivity
    {
        public int Id { get; set; }
        public int Synagogue_Id { get; set; }
        public int Activity_Type { get; set; }
        public TimeSpan? Start_Time { get; set; }
    }

    /// <summary>
    /// A row of sp_getMenu.
    /// </summary>
    [Keyless]
    public class SpGetMenu
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Details { get; set; }
        public int? ParentRef { get; set; }
        public bool IsExpanded { get; set; }
    }

    /// <summary>
    /// A row of sp_get_updaters_permissions.
    /// </summary>
    [Keyless]
    public class Updaters_Permissions
    {
        public int Updater_Id { get; set; }
        public int Synagogue_Id { get; set; }
    }
}
