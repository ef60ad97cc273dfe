using EvteRel.IBL.DAL.Models.Tasks;
using Microsoft.EntityFrameworkCore;

namespace EvteRel.BL.DAL
{
    /// <summary>
    /// The service tasks database, reached through the TASKS_DB_CONNECTION setting.
    /// </summary>
    public class TasksDbContext : DbContext
    {
        public DbSet<ServiceTask> Tasks { get; set; } = null!;
        public DbSet<ScheduledMenu> ScheduledMenus { get; set; } = null!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            RemoteDbContext.UseMariaDb(optionsBuilder, "TASKS_DB_CONNECTION");
        }
    }
}
