using System.Collections.Concurrent;
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.StoredProcedures;
using Microsoft.EntityFrameworkCore;

namespace EvteRel.BL.DAL
{
    /// <summary>
    /// The synagogues database, reached through the REMOTE_DB_CONNECTION setting.
    /// </summary>
    public class RemoteDbContext : DbContext
    {
        public DbSet<SpGetActivities> SPGetActivities { get; set; } = null!;
        public DbSet<SpGetMenu> SP_GetMenu { get; set; } = null!;
        public DbSet<SpGetSynagogueActivity> SP_GetSynagogueActivity { get; set; } = null!;
        public DbSet<SpGetSynagogues> SP_GetSynagogues { get; set; } = null!;
        public DbSet<Updaters_Permissions> UpdaterPermissions { get; set; } = null!;
        public DbSet<Configuration> Configurations { get; set; } = null!;
        public DbSet<Message> Messages { get; set; } = null!;
        public DbSet<Activity> Activities { get; set; } = null!;
        public DbSet<Time> Times { get; set; } = null!;
        public DbSet<ActivityType> ActivityTypes { get; set; } = null!;

        // Each repository call creates a context, so the server's version is detected once per
        // connection string rather than with an extra connection every time.
        private static readonly ConcurrentDictionary<string, ServerVersion> ServerVersions = new();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            UseMariaDb(optionsBuilder, "REMOTE_DB_CONNECTION");
        }

        /// <summary>
        /// Points a context at the MariaDB server whose connection string the environment variable
        /// <paramref name="setting"/> holds.
        /// </summary>
        internal static void UseMariaDb(DbContextOptionsBuilder optionsBuilder, string setting)
        {
            string connectionString = Environment.GetEnvironmentVariable(setting) ?? throw new InvalidOperationException($"{setting} is not set");
            optionsBuilder.UseMySql(connectionString, ServerVersions.GetOrAdd(connectionString, ServerVersion.AutoDetect));
        }
    }
}
