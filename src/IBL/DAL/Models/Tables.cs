/*
 * Entity classes for tables of the synagogues database, read and written through RemoteDbContext.
 * The tests show UpdateDayTimes turning Time rows into Activity start times and ActivityType
 * details, and switching Message rows by their dates.
 */
using System.ComponentModel.DataAnnotations;

namespace EvteRel.IBL.DAL.Models.Tables
{
    /// <summary>
    /// The halachic times of one day, keyed by its date as "dd/MM/yyyy".
    /// </summary>
    public class Time
    {
        /// <summary>
        /// The key is text, so a day is found only when its date is formatted exactly as
        /// dd/MM/yyyy.
        /// </summary>
        [Key]
        public string Date { get; set; } = "";
        public TimeSpan? HalotHaShachar { get; set; }
        public TimeSpan? Sunrise { get; set; }
        public TimeSpan? KeriatShema_Magen { get; set; }
        public TimeSpan? KeriatShema_Gra { get; set; }
        public TimeSpan? BirkotKeriatShema { get; set; }
        public TimeSpan? Sunset { get; set; }
        public TimeSpan? TzetHakohavim { get; set; }
        public TimeSpan? Motzash { get; set; }
        public TimeSpan? HadlakatNerot { get; set; }
        /// <summary>
        /// These six times are stored as text, and the tests expect them copied into menu details
        /// unformatted, taken from the Saturday row.
        /// </summary>
        public string? Tzizit { get; set; }
        public string? Hatsot { get; set; }
        public string? MinhaGedola { get; set; }
        public string? MinhaKetana { get; set; }
        public string? PlagMinha { get; set; }
        public string? RabenuTam { get; set; }
    }

    public class Activity
    {
        public int Id { get; set; }
        public int Activity_Type { get; set; }
        /// <summary>
        /// Time_Type picks the base time and the direction of the offset, and Calc_Value gives its
        /// minutes; a null Time_Type leaves Start_Time as it is.
        /// </summary>
        public int? Time_Type { get; set; }
        public int? Calc_Value { get; set; }
        public TimeSpan? Start_Time { get; set; }
        public int Active { get; set; }
    }

    public class ActivityType
    {
        public int Id { get; set; }
        public int Section_Id { get; set; }
        public int? ParentRef { get; set; }
        public bool Active { get; set; }
        public bool IsExpanded { get; set; }
        public string? Details { get; set; }
    }

    public class Configuration
    {
        [Key]
        public string Name { get; set; } = "";
        public string? Value { get; set; }
    }

    public class Message
    {
        public int id { get; set; }
        public bool active { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
    }
}
