/*
 * Reads and writes ServiceTask and ScheduledMenu rows, opening a fresh TasksDbContext for each
 * call and returning materialized arrays, so callers hold detached entities. Update and
 * SaveScheduledMenu take such detached entities back: EF's Update marks every property modified
 * and writes the whole row, or inserts the entity when its key is unset and generated by the
 * store.
 */
using EvteRel.BL.DAL;
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.Models.Tasks;
using EvteRel.IBL.DAL.Repositories;
using EvteRel.IBL.DAL.StoredProcedures;
using Microsoft.EntityFrameworkCore;

namespace EvteRel.BL.Repositories
{
    public class TasksRepository : ITasksRepository
    {
        public async Task<ServiceTask[]> GetTasks()
        {
            using (TasksDbContext context = new TasksDbContext())
            {

                return await context.Tasks.ToArrayAsync();
            }
        }
        public async Task<ServiceTask[]> GetActiveTasks()
        {
            using (TasksDbContext context = new TasksDbContext())
            {
                // Only rows whose Active flag is set are returned; GetTasks returns every row.
                return await context.Tasks.Where(t => t.Active).ToArrayAsync();
            }
        }

        public async Task Update(ServiceTask task)
        {
            using (var context = new TasksDbContext())
            {
                context.Update(task);
                await context.SaveChangesAsync();
            }
        }

        public async Task<ScheduledMenu[]> GetActiveScheduledMenus()
        {
            using (TasksDbContext context = new TasksDbContext())
            {
                return await context.ScheduledMenus.Where(t => t.Active).ToArrayAsync();
            }
        }

        public async Task SaveScheduledMenu(ScheduledMenu scheduledMenu)
        {
            using (var context = new TasksDbContext())
            {
                context.ScheduledMenus.Update(scheduledMenu);
                await context.SaveChangesAsync();
            }
        }

        public async Task<ScheduledMenu[]> GetScheduledMenus()
        {
            using (TasksDbContext context = new TasksDbContext())
            {

                return await context.ScheduledMenus.ToArrayAsync();
            }
        }
    }
}
