/*
 * Tests each ISyanagoguesRepository read and write against the shared test database. Each test
 * first empties the database with TestDatabase.Reset, then seeds rows either as mapped entities
 * or, for the tables behind the stored procedures, with raw Insert. Results are ordered before
 * they are compared, because row order is not asserted.
 */
using EvteRel.BL.Repositories;
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.Repositories;
using Microsoft.EntityFrameworkCore;
using static EvteRel.BL.Tests.TestDatabase;

namespace EvteRel.BL.Tests
{
    public class SyanagoguesRepositoryTests
    {
        private readonly ISyanagoguesRepository repository = new SyanagoguesRepository();

        /// <summary>
        /// Two synagogues in city 10 and one in city 20; activities 1, 2 and 5 are active of type 5,
        /// 3 is inactive and 4 is of type 6.
        /// </summary>
        private static void SeedSynagogues()
        {
            Reset();
            Insert("Synagogues", "Id, Name, City_Id", [1, "Ohel Moshe", 10], [2, "Beit El", 10], [3, "Heichal Shlomo", 20]);
            // Activity 3 differs from activity 1 only in Active, and activity 4 differs only in
            // type, so each filter is checked by a single row.
            Insert("Activities", "Id, Synagogue_Id, Activity_Type, Start_Time, Active",
                [1, 1, 5, "07:00", 1], [2, 2, 5, "08:00", 1], [3, 1, 5, "09:00", 0], [4, 1, 6, "10:00", 1], [5, 3, 5, "11:00", 1]);
        }

        [Fact]
        public void GetSynagogues_ReturnsTheCitysSynagogues()
        {
            SeedSynagogues();
            Assert.Equal(["Ohel Moshe", "Beit El"], repository.GetSynagogues(10).OrderBy(t => t.Id).Select(t => t.Name));
        }

        [Fact]
        public void GetActivities_ReturnsActiveActivitiesOfTheTypeWithTheirSynagogue()
        {
            SeedSynagogues();
            // Type 5 selects activities 1, 2 and 5, because 3 is inactive and 4 has type 6;
            // activity 5 belongs to a synagogue in city 20, so this call does not filter by city.
            var activities = repository.GetActivities(5).OrderBy(t => t.Id).ToList();
            Assert.Equal([1, 2, 5], activities.Select(t => t.Id));
            Assert.Equal(["Ohel Moshe", "Beit El", "Heichal Shlomo"], activities.Select(t => t.Synagogue_Name));
            // After ordering, activities[1] is activity 2, seeded as "08:00", which comes back as
            // a TimeSpan of 8 hours.
            Assert.Equal(new TimeSpan(8, 0, 0), activities[1].Start_Time);
        }

        [Fact]
        public void GetSynagogueActivities_ReturnsTheSynagoguesActiveActivities()
        {
            SeedSynagogues();
            // Synagogue 1 has activities 1, 3 and 4. Activity 3 is left out as inactive, while 4
            // stays although its type is 6, so no type filter applies here.
            Assert.Equal([1, 4], repository.GetSynagogueActivities(1).OrderBy(t => t.Id).Select(t => t.Id));
        }

        [Fact]
        public void GetSynagogueActivity_ReturnsTheActivityOrNull()
        {
            SeedSynagogues();
            var activity = repository.GetSynagogueActivity(4);
            Assert.Equal((4, 1, 6, new TimeSpan(10, 0, 0)), (activity.Id, activity.Synagogue_Id, activity.Activity_Type, activity.Start_Time!.Value));
            // An unknown id yields null rather than an exception.
            Assert.Null(repository.GetSynagogueActivity(99));
        }

        [Fact]
        public void GetMenu_ReturnsTheSectionsActiveItems()
        {
            Reset();
            Insert("ActivityTypes", "Id, Name, Section_Id, ParentRef, Active, IsExpanded, Details",
                [1, "Prayers", 1, null, true, true, "daily"], [2, "Shacharit", 1, 1, true, false, null],
                [3, "Hidden", 1, null, false, false, null], [4, "Lessons", 2, null, true, false, null]);
            // Section 1 holds items 1 to 3, but 3 is inactive and 4 is in section 2, which leaves
            // 1 and 2; their null Details and ParentRef come back as null.
            var menu = repository.GetMenu(1).OrderBy(t => t.Id).ToList();
            Assert.Equal([1, 2], menu.Select(t => t.Id));
            Assert.Equal(("Prayers", "daily", (int?)null, true), (menu[0].Name, menu[0].Details, menu[0].ParentRef, menu[0].IsExpanded));
            Assert.Equal(("Shacharit", (string?)null, (int?)1, false), (menu[1].Name, menu[1].Details, menu[1].ParentRef, menu[1].IsExpanded));
        }

        [Fact]
        public void GetUpdatersPermissions_ReturnsEveryPermission()
        {
            Reset();
            Insert("Updaters_Permissions", "Updater_Id, Synagogue_Id", [7, 1], [7, 2], [8, 2]);
            Assert.Equal([(7, 1), (7, 2), (8, 2)], repository.GetUpdatersPermissions().Select(t => (t.Updater_Id, t.Synagogue_Id)).Order());
        }

        [Fact]
        public void GetConfiguration_ReturnsTheValueOrNull()
        {
            // Reset also accepts entities for mapped tables, and a configuration name with no row
            // returns null.
            Reset(new Configuration { Name = "City", Value = "10" }, new Configuration { Name = "Language", Value = "he" });
            Assert.Equal("he", repository.GetConfiguration("Language"));
            Assert.Null(repository.GetConfiguration("Missing"));
        }

        [Fact]
        public void GetMessages_ReturnsTheActiveMessages()
        {
            Reset(new Message { active = true }, new Message { active = false }, new Message { active = true });
            Assert.Equal(2, repository.GetMessages().Count);
        }

        [Fact]
        public async Task AddMessage_And_RemoveMessage_WriteTheRow()
        {
            Reset(new Message { active = true });
            // AddMessage returns the new row's id, which the lookup and the removal below rely on.
            int id = await repository.AddMessage(new Message { active = true, start_date = DateTime.Today, end_date = DateTime.Today.AddDays(1) });
            Assert.Contains(repository.GetMessages(), t => t.id == id && t.end_date == DateTime.Today.AddDays(1));
            Assert.True(await repository.RemoveMessage(id));
            // After the removal, only the seeded message is left.
            Assert.NotEqual(id, Assert.Single(repository.GetMessages()).id);
            // Removing an id that is already gone throws DbUpdateConcurrencyException instead of
            // returning false.
            await Assert.ThrowsAsync<DbUpdateConcurrencyException>(() => repository.RemoveMessage(id));
        }

        [Fact]
        public void PlainReads_ReturnEveryRow()
        {
            Reset(new Activity { Id = 1, Active = 1 }, new Activity { Id = 2, Active = 0 },
                new ActivityType { Id = 1, Section_Id = 1 }, new ActivityType { Id = 2, Section_Id = 3 },
                Day(new DateTime(2026, 12, 13), 1), Day(new DateTime(2026, 12, 14), 2));
            // The parameterless reads have no filter, so they return the inactive activity 2 and
            // the types of both sections.
            Assert.Equal([1, 2], repository.GetActivities().Select(t => t.Id).Order());
            Assert.Equal([1, 2], repository.GetActivityTypes().Select(t => t.Id).Order());
            Assert.Equal(3, repository.GetActivityType(2)!.Section_Id);
            Assert.Null(repository.GetActivityType(99));
            Assert.Equal(["13/12/2026", "14/12/2026"], repository.GetTimes().Select(t => t.Date).Order());
        }

        [Fact]
        public async Task DateTimes_ReturnTheDatesRow()
        {
            DateTime saturday = SyanagoguesRepository.GetNextWeekday(DateTime.Now, DayOfWeek.Saturday);
            // Saturday gets minute 1 and the following Sunday gets minute 2. A Sunset of 17:02
            // therefore identifies the Sunday row, and 17:01 shows that GetSaturdayTimes reads the
            // coming Saturday's row.
            Reset(Day(saturday, 1), Day(saturday.AddDays(1), 2));
            Assert.Equal(new TimeSpan(17, 2, 0), (await repository.GetDateTimes(saturday.AddDays(1).ToString("dd/MM/yyyy"))).Sunset);
            await Assert.ThrowsAsync<KeyNotFoundException>(() => repository.GetDateTimes("01/01/1900"));
            Assert.Equal(new TimeSpan(17, 1, 0), (await repository.GetSaturdayTimes()).Sunset);

            DateTime wednesday = new DateTime(2026, 12, 16);
            // From a Wednesday, the next Saturday is three days on. From a Saturday, the next
            // Friday is six days on, and asking a Saturday for Saturday returns that same day.
            Assert.Equal(new DateTime(2026, 12, 19), SyanagoguesRepository.GetNextWeekday(wednesday, DayOfWeek.Saturday));
            Assert.Equal(new DateTime(2026, 12, 25), SyanagoguesRepository.GetNextWeekday(new DateTime(2026, 12, 19), DayOfWeek.Friday));
            Assert.Equal(new DateTime(2026, 12, 19), SyanagoguesRepository.GetNextWeekday(new DateTime(2026, 12, 19), DayOfWeek.Saturday));
        }

        [Fact]
        public async Task UpdateActivityTypes_ActivatesListedMenusAndTheirChildren()
        {
            Reset(new ActivityType { Id = 1, Section_Id = 1, Active = true, IsExpanded = true },
                new ActivityType { Id = 2, Section_Id = 2 },
                new ActivityType { Id = 3, Section_Id = 3, ParentRef = 2 },
                new ActivityType { Id = 4, Section_Id = 2, Active = true, IsExpanded = true });
            // Listing menu 2, with 2 as the expanded menu, activates and expands it and also
            // activates its child 3. Item 4 shares section 2 but is not listed, so it is switched
            // off and collapsed, while item 1 in section 1 keeps its flags.
            Assert.True(await repository.UpdateActivityTypes([2], 2));
            Assert.Equal([(1, true, true), (2, true, true), (3, true, false), (4, false, false)],
                repository.GetActivityTypes().OrderBy(t => t.Id).Select(t => (t.Id, t.Active, t.IsExpanded)));
        }
    }
}
