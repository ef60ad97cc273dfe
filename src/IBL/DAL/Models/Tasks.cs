/*
 * Entities of the service tasks database, exposed by TasksDbContext as Tasks and ScheduledMenus.
 */
namespace EvteRel.IBL.DAL.Models.Tasks
{
    public class ServiceTask
    {
        public int Id { get; set; }
        public bool Active { get; set; }
    }

    public class ScheduledMenu
    {
        public int Id { get; set; }
        public bool Active { get; set; }
    }
}
