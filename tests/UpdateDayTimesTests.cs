/*
 * Tests UpdateDayTimes against Times rows for today, the coming Friday and the coming Saturday.
 * The constructor builds one row per distinct date, each with its own minute, so every assertion
 * can tell which day's row a value came from. Each test seeds those rows together with the
 * entities it checks, runs UpdateDayTimes and reads the results back.
 */
using EvteRel.BL.Repositories;
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.Repositories;
using static EvteRel.BL.Tests.TestDatabase;

namespace EvteRel.BL.Tests
{
    /// <summary>
    /// UpdateDayTimes reads today's row and the coming Friday's and Saturday's; on a Friday or a
    /// Saturday two of them are the same row, so the expectations look each one up by its date.
    /// </summary>
    public class UpdateDayTimesTests
    {
        private readonly ISyanagoguesRepository repository = new SyanagoguesRepository();
        private readonly Time today, friday, saturday;
        private readonly Time[] days;

        public UpdateDayTimesTests()
        {
            DateTime now = DateTime.Now;
            DateTime[] dates = [now.Date, SyanagoguesRepository.GetNextWeekday(now, DayOfWeek.Friday).Date, SyanagoguesRepository.GetNextWeekday(now, DayOfWeek.Saturday).Date];
            // Distinct keeps one row per date. On a Saturday, for example, the dates are today,
            // the Friday six days on and today again, which gives two rows with minutes 1 and 2.
            days = dates.Distinct().Select((date, n) => Day(date, n + 1)).ToArray();
            // Maps each of the three dates back to its row, so today, friday and saturday may be
            // the same object.
            Time[] rows = dates.Select(date => days.Single(t => t.Date == date.ToString("dd/MM/yyyy"))).ToArray();
            (today, friday, saturday) = (rows[0], rows[1], rows[2]);
        }

        private static TimeSpan Minutes(int minutes) => TimeSpan.FromMinutes(minutes);

        [Fact]
        public void UpdateDayTimes_SavesTheStartTimes()
        {
            // Time type 1 with Calc_Value 15 sets the start to today's sunset minus 15 minutes.
            Reset([.. days, new Activity { Id = 1, Activity_Type = 1, Time_Type = 1, Calc_Value = 15, Active = 1 }]);
            repository.UpdateDayTimes();
            Assert.Equal(today.Sunset - Minutes(15), repository.GetActivities().Single().Start_Time);
        }

        [Fact]
        public void StartTimes_FollowTheTimeTypeAndTheSabbathRows()
        {
            // Each case is one activity seeded at noon with Calc_Value 10. An expected value of
            // noon means the start time was left alone, as happens for time type 4, an inactive
            // activity or a null time type.
            var noon = new TimeSpan(12, 0, 0);
            (int activityType, int? timeType, int active, TimeSpan? expected)[] cases =
            [
                (1, 1, 1, today.Sunset - Minutes(10)),
                (1, 2, 1, today.Sunrise - Minutes(10)),
                (1, 3, 1, today.TzetHakohavim),
                (1, 5, 1, today.TzetHakohavim + Minutes(10)),
                (1, 7, 1, today.Sunset + Minutes(10)),
                (1, 4, 1, noon),
                (1, 8, 1, friday.HadlakatNerot - Minutes(10)),
                (1, 9, 1, friday.HadlakatNerot + Minutes(10)),
                (1, 10, 1, saturday.Motzash - Minutes(10)),
                (1, 11, 1, saturday.Motzash + Minutes(10)),
                (6, 1, 1, friday.Sunset - Minutes(10)),
                (8, 1, 1, friday.Sunset - Minutes(10)),
                (8, 10, 1, saturday.Motzash - Minutes(10)),
                (11, 1, 1, today.Sunset - Minutes(10)),
                (1, 1, 0, noon),
                (1, null, 1, noon),
            ];
            // Ids follow the case order, so the results ordered by Id line up with the cases.
            Reset([.. days, .. cases.Select((c, i) => new Activity { Id = i + 1, Activity_Type = c.activityType, Time_Type = c.timeType, Calc_Value = 10, Start_Time = noon, Active = c.active })]);
            repository.UpdateDayTimes();
            // Activity types 6 and 8 take time type 1 from Friday's row, while type 11 and the
            // rest use today's row.
            Assert.Equal(cases.Select(c => c.expected), repository.GetActivities().OrderBy(t => t.Id).Select(t => t.Start_Time));
        }

        [Fact]
        public void DailyTimeMenuItems_GetTheirDetails()
        {
            // Menu items 71 to 86 start as "kept", and every one except 71 is overwritten. Time
            // columns are written as hh:mm, and the text columns are copied from Saturday's row.
            Reset([.. days, .. Enumerable.Range(71, 16).Select(id => new ActivityType { Id = id, Details = "kept" })]);
            repository.UpdateDayTimes();
            static string? Hm(TimeSpan? time) => time!.Value.ToString(@"hh\:mm");
            string?[] expected =
            [
                "kept", Hm(today.HalotHaShachar), saturday.Tzizit, Hm(today.Sunrise), Hm(today.KeriatShema_Magen),
                Hm(today.KeriatShema_Gra), Hm(today.BirkotKeriatShema), saturday.Hatsot, saturday.MinhaGedola,
                saturday.MinhaKetana, saturday.PlagMinha, Hm(today.Sunset), Hm(today.TzetHakohavim),
                Hm(saturday.Motzash), saturday.RabenuTam, Hm(friday.HadlakatNerot),
            ];
            Assert.Equal(expected, repository.GetActivityTypes().OrderBy(t => t.Id).Select(t => t.Details));
        }

        [Fact]
        public void Messages_AreActiveWithinTheirDatesOnly()
        {
            // UpdateDayTimes sets each message's flag from its dates alone. The current message
            // and the switched-off current message end up active, while the ended one and the
            // future one end up inactive.
            DateTime now = DateTime.Now;
            // The last one stands for a message that an earlier run switched off before its start.
            Reset(new Message { active = true, start_date = now.AddDays(-1), end_date = now.AddDays(1) },
                new Message { active = true, start_date = now.AddDays(-10), end_date = now.AddDays(-1) },
                new Message { active = true, start_date = now.AddDays(1), end_date = now.AddDays(2) },
                new Message { active = false, start_date = now.AddDays(-1), end_date = now.AddDays(1) });
            repository.UpdateDayTimes();
            List<Message> active = repository.GetMessages();
            Assert.Equal(2, active.Count);
            Assert.All(active, t => Assert.True(t.start_date < now && t.end_date > now));
        }

        [Fact]
        public void LastUpdateDayTimes_IsCreatedThenStamped()
        {
            Reset();
            repository.UpdateDayTimes();
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), repository.GetConfiguration("LastUpdateDayTimes"));
            // An existing setting is overwritten with today's date in dd/MM/yyyy form, just as a
            // missing one is created.
            Reset(new Configuration { Name = "LastUpdateDayTimes", Value = "01/01/2000" });
            repository.UpdateDayTimes();
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), repository.GetConfiguration("LastUpdateDayTimes"));
        }

        [Fact]
        public void UpdateDayTimes_SavesNothingWhenTodaysRowIsMissing()
        {
            DateTime now = DateTime.Now;
            Reset(new Activity { Id = 1, Activity_Type = 1, Time_Type = 1, Active = 1 },
                new Message { active = true, start_date = now.AddDays(-2), end_date = now.AddDays(-1) });
            // With no Times rows the call throws. The expired message that is still active and the
            // absent setting show that nothing was saved.
            Assert.Throws<NullReferenceException>(repository.UpdateDayTimes);
            Assert.Single(repository.GetMessages());
            Assert.Null(repository.GetConfiguration("LastUpdateDayTimes"));
        }
    }
}
