/*
 * Tests TasksRepository's listing and saving of service tasks and scheduled menus. Each test
 * starts from three rows of each kind, where id 2 is inactive and ids 1 and 3 are active.
 */
using EvteRel.BL.DAL;
using EvteRel.BL.Repositories;
using EvteRel.IBL.DAL.Models.Tasks;
using EvteRel.IBL.DAL.Repositories;

namespace EvteRel.BL.Tests
{
    public class TasksRepositoryTests
    {
        private readonly ITasksRepository repository = new TasksRepository();

        public TasksRepositoryTests()
        {
            // Reset empties every table, Tasks and ScheduledMenus included, through a
            // RemoteDbContext; the seed then goes through TasksDbContext.
            TestDatabase.Reset();
            using (TasksDbContext context = new TasksDbContext())
            {
                context.AddRange(new ServiceTask { Id = 1, Active = true }, new ServiceTask { Id = 2, Active = false }, new ServiceTask { Id = 3, Active = true });
                context.AddRange(new ScheduledMenu { Id = 1, Active = true }, new ScheduledMenu { Id = 2, Active = false }, new ScheduledMenu { Id = 3, Active = true });
                context.SaveChanges();
            }
        }

        [Fact]
        public async Task ServiceTasks_AreListedAndUpdated()
        {
            Assert.Equal([1, 2, 3], (await repository.GetTasks()).Select(t => t.Id).Order());
            Assert.Equal([1, 3], (await repository.GetActiveTasks()).Select(t => t.Id).Order());
            await repository.Update(new ServiceTask { Id = 3, Active = false });
            // A task with the default Id 0 is inserted rather than updated, and the database gives
            // it Id 4. Since task 3 was switched off above, tasks 1 and 4 are left active.
            await repository.Update(new ServiceTask { Active = true });
            Assert.Equal(4, (await repository.GetTasks()).Length);
            Assert.Equal([1, 4], (await repository.GetActiveTasks()).Select(t => t.Id).Order());
        }

        [Fact]
        public async Task ScheduledMenus_AreListedAndSaved()
        {
            Assert.Equal([1, 2, 3], (await repository.GetScheduledMenus()).Select(t => t.Id).Order());
            Assert.Equal([1, 3], (await repository.GetActiveScheduledMenus()).Select(t => t.Id).Order());
            await repository.SaveScheduledMenu(new ScheduledMenu { Id = 1, Active = false });
            // The same rule holds for scheduled menus: menu 1 is switched off and the new menu 4
            // is active.
            await repository.SaveScheduledMenu(new ScheduledMenu { Active = true });
            Assert.Equal(4, (await repository.GetScheduledMenus()).Length);
            Assert.Equal([3, 4], (await repository.GetActiveScheduledMenus()).Select(t => t.Id).Order());
        }
    }
}
