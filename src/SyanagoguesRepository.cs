/*
 * Reads synagogue, activity, menu, message, configuration and daily time data from the remote
 * database, partly through stored procedures, and recalculates the activity start times for the
 * day. Each public method opens its own RemoteDbContext and materializes its results before that
 * context is disposed, so no state is shared between calls. UpdateDayTimes is the main write path.
 * It loads the Time rows for today, the next Friday and the next Saturday, then runs three
 * start-time passes over active activities through GetStartTime. It then refreshes message active
 * flags, activity type details and the LastUpdateDayTimes configuration, and saves everything in
 * one SaveChanges.
 */
using EvteRel.BL.DAL;
using EvteRel.IBL.DAL.Models;
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.Repositories;
using EvteRel.IBL.DAL.StoredProcedures;
using Microsoft.EntityFrameworkCore;

namespace EvteRel.BL.Repositories
{
    public class SyanagoguesRepository : ISyanagoguesRepository
    {
        /// <summary>
        /// The {0} placeholder makes FromSqlRaw send activityType as a database parameter rather
        /// than splicing it into the SQL text. ToList runs the CALL before the context is disposed
        /// at the end of the using block.
        /// </summary>
        public List<SpGetActivities> GetActivities(int activityType)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.SPGetActivities.FromSqlRaw("CALL sp_get_activities ({0})", activityType).ToList();
            }
        }

        public List<SpGetMenu> GetMenu(int sectionId)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.SP_GetMenu.FromSqlRaw("CALL sp_getMenu ({0})", sectionId).ToList();
            }
        }

        public List<SpGetSynagogueActivity> GetSynagogueActivities(int synagogueId)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.SP_GetSynagogueActivity.FromSqlRaw("CALL sp_getSynagogue_activities_inner ({0})", synagogueId).ToList();
            }
        }

        public SpGetSynagogueActivity GetSynagogueActivity(int activityId)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // Materializing with ToList before FirstOrDefault leaves the CALL statement
                // uncomposed, since EF Core cannot wrap a stored procedure call in further SQL.
                // The result is null when the procedure returns no rows.
                return context.SP_GetSynagogueActivity.FromSqlRaw("CALL sp_activity ({0})", activityId).ToList().FirstOrDefault();
            }
        }

        public List<SpGetSynagogues> GetSynagogues(int city_id)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.SP_GetSynagogues.FromSqlRaw("CALL sp_get_synagogues ({0})", city_id).ToList();
            }
        }

        public string? GetConfiguration(string name)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // Returns null both when no row has this name and when the matching row's Value is
                // null.
                return context.Configurations.FirstOrDefault(t => t.Name == name)?.Value;
            }
        }

        public List<Message> GetMessages()
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.Messages.Where(t => t.active).ToList();
            }
        }

        public List<Activity> GetActivities()
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.Activities.ToList();
            }
        }

        public List<Time> GetTimes()
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.Times.ToList();
            }
        }

        public async Task<Time> GetDateTimes(string date)
        {
            using RemoteDbContext context = new RemoteDbContext();
            // FindAsync looks the row up by primary key, which is the date string itself, so date
            // must match the stored key exactly; the other methods build keys as dd/MM/yyyy. A
            // missing row throws KeyNotFoundException instead of returning null.
            return await context.Times.FindAsync(date) ?? throw new KeyNotFoundException($"date {date} not found");
        }

        public List<ActivityType> GetActivityTypes()
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.ActivityTypes.ToList();
            }
        }

        public ActivityType? GetActivityType(int id)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // Find returns null when no type has this id.
                return context.ActivityTypes.Find(id);
            }
        }

        public IReadOnlyCollection<Updaters_Permissions> GetUpdatersPermissions()
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                return context.UpdaterPermissions.FromSqlRaw("CALL sp_get_updaters_permissions").ToArray();
            }
        }

        public async Task<Time> GetSaturdayTimes()
        {
            using RemoteDbContext context = new RemoteDbContext();
            DateTime today = DateTime.Now;
            // On a Saturday this is today itself, not the Saturday of the following week.
            DateTime saturdayDate = GetNextWeekday(today, DayOfWeek.Saturday);
            return await context.Times.FindAsync(saturdayDate.ToString("dd/MM/yyyy")) ?? throw new KeyNotFoundException($"shabbat date {saturdayDate} not found");
        }

        public void UpdateDayTimes()
        {
            DateTime today = DateTime.Now;
            DateTime nextFriday = GetNextWeekday(today, DayOfWeek.Friday);
            DateTime nextSaturday = GetNextWeekday(today, DayOfWeek.Saturday);
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // Only active activities that have a Time_Type are loaded, which is what lets the
                // passes below dereference Time_Type!.Value. Every entity here is tracked, so
                // assigning Start_Time is enough for SaveChanges to write it.
                Activity[] activities = context.Activities.Where(t => t.Time_Type != null && t.Active == 1).ToArray();
                // Time rows are keyed by the date as dd/MM/yyyy. On a Friday nextFriday is today,
                // and on a Saturday nextSaturday is today.
                Time dayTime = context.Times.Find(today.ToString("dd/MM/yyyy"));
                Time fridayTime = context.Times.Find(nextFriday.ToString("dd/MM/yyyy"));
                Time shabbatTime = context.Times.Find(nextSaturday.ToString("dd/MM/yyyy"));
                int[] saturdayActivityTypes = new int[] { 6, 7, 8, 9, 10 };
                int[] shabbatTimeTypes = new int[] { 8, 9, 10, 11 };
                int[] saturdayTimeTypes = new int[] { 10, 11 };
                int[] shabbatDayActivityTypes = new int[] { 8, 9, 10 };
                int[] preShabatActivityTypes = new int[] { 6, 7 };
                // Order matters because later passes overwrite Start_Time. An activity outside
                // saturdayActivityTypes whose Time_Type is 8 to 11 first gets today's time here,
                // then CalculateBeforeAndAfterShabbat replaces it from the Friday or Saturday row.
                // Activity types 8 to 10 with those time types are set by both later passes with
                // the same result.
                CalculateYemotHol(activities, saturdayActivityTypes, dayTime);
                CalculateBeforeAndAfterShabbat(activities, shabbatTimeTypes, preShabatActivityTypes, saturdayTimeTypes, shabbatTime, fridayTime);
                CalculateShabbat(activities, shabbatDayActivityTypes, saturdayTimeTypes, shabbatTime, fridayTime);
                UpdateActiveMessages(context, today);
                UpdateDailyTimes(context, dayTime, shabbatTime, fridayTime);
                UpdateLastUpdateDayTimes(context);
                // One SaveChanges writes the activity times, message flags, type details and
                // configuration value together.
                context.SaveChanges();
            }
        }

        private static void UpdateLastUpdateDayTimes(RemoteDbContext context)
        {
            // Inserts the LastUpdateDayTimes row if it is missing. Value is assigned after Add
            // because the added entity stays tracked. Nothing is saved here, so the caller's
            // SaveChanges persists it.
            var configuration = context.Configurations.FirstOrDefault(t => t.Name == "LastUpdateDayTimes");
            if (configuration == null)
            {
                configuration = new Configuration()
                {
                    Name = "LastUpdateDayTimes"
                };
                context.Configurations.Add(configuration);
            }
            configuration.Value = DateTime.Now.ToString("dd/MM/yyyy");
        }

        private static void UpdateDailyTimes(RemoteDbContext context, Time todayTime, Time saturdayTime, Time fridayTime)
        {
            foreach (ActivityType activityType in context.ActivityTypes.AsEnumerable())
            {
                // time stays null for ids without a case, and for string columns that are null, so
                // those types keep their existing Details.
                string time = null;
                switch (activityType.Id)
                {
                    case 72:
                        // The colon must be escaped in a custom TimeSpan format, so 5:07 becomes
                        // "05:07". Each Value call expects that column of the chosen Time row to
                        // be set.
                        time = todayTime.HalotHaShachar!.Value.ToString(@"hh\:mm");
                        break;
                    case 73:
                        // Cases that read saturdayTime or fridayTime show the coming Shabbat's
                        // values even on weekdays. String columns are copied as stored, without
                        // reformatting.
                        time = saturdayTime.Tzizit!;
                        break;
                    case 74:
                        time = todayTime.Sunrise!.Value.ToString(@"hh\:mm");
                        break;
                    case 75:
                        time = todayTime.KeriatShema_Magen!.Value.ToString(@"hh\:mm");
                        break;
                    case 76:
                        time = todayTime.KeriatShema_Gra!.Value.ToString(@"hh\:mm");
                        break;
                    case 77:
                        time = todayTime.BirkotKeriatShema!.Value.ToString(@"hh\:mm");
                        break;
                    case 78:
                        time = saturdayTime.Hatsot!;
                        break;
                    case 79:
                        time = saturdayTime.MinhaGedola!;
                        break;
                    case 80:
                        time = saturdayTime.MinhaKetana!;
                        break;
                    case 81:
                        time = saturdayTime.PlagMinha!;
                        break;
                    case 82:
                        time = todayTime.Sunset!.Value.ToString(@"hh\:mm");
                        break;
                    case 83:
                        time = todayTime.TzetHakohavim!.Value.ToString(@"hh\:mm");
                        break;
                    case 84:
                        time = saturdayTime.Motzash!.Value.ToString(@"hh\:mm");
                        break;
                    case 85:
                        time = saturdayTime.RabenuTam!;
                        break;
                    case 86:
                        time = fridayTime.HadlakatNerot!.Value.ToString(@"hh\:mm");
                        break;
                }
                if (time != null)
                {
                    activityType.Details = time;
                }
            }
        }

        private static void UpdateActiveMessages(RemoteDbContext context, DateTime todayDate)
        {
            // Inactive messages that have not ended are examined too, so a message switched off
            // before its start date is switched back on once its dates come.
            foreach (var message in context.Messages.Where(t => t.active || t.end_date >= todayDate).AsEnumerable())
            {
                // Active exactly when start_date <= todayDate <= end_date, both ends inclusive.
                // todayDate carries the current clock time, so a message whose end_date is stored
                // at midnight stops being active once that midnight passes.
                message.active = todayDate >= message.start_date && todayDate <= message.end_date;
            }
        }

        private void CalculateShabbat(Activity[] allActivities, int[] shabbatDayActivityTypes, int[] saturdayTimeTypes, Time saturdayTime, Time fridayTime)
        {
            // Takes activities whose Activity_Type is in shabbatDayActivityTypes whatever their
            // Time_Type. A Time_Type in saturdayTimeTypes uses the Saturday row; any other uses
            // the Friday row.
            foreach (var item in allActivities.Where(t => shabbatDayActivityTypes.Contains(t.Activity_Type)))
            {
                var time = saturdayTimeTypes.Contains(item.Time_Type!.Value) ? saturdayTime : fridayTime;
                item.Start_Time = GetStartTime(time, item);
            }
        }

        private void CalculateBeforeAndAfterShabbat(Activity[] allActivities, int[] shabbatTimeTypes, int[] preShabatActivityTypes, int[] saturdayTimeTypes, Time saturdayTime, Time fridayTime)
        {
            // Selects by either Time_Type in shabbatTimeTypes or Activity_Type in
            // preShabatActivityTypes. An activity of any type with a Shabbat-relative time is
            // therefore moved onto the Friday or Saturday row.
            foreach (var item in allActivities.Where(t => shabbatTimeTypes.Contains(t.Time_Type!.Value) || preShabatActivityTypes.Contains(t.Activity_Type)))
            {
                var time = saturdayTimeTypes.Contains(item.Time_Type!.Value) ? saturdayTime : fridayTime;
                item.Start_Time = GetStartTime(time, item);
            }
        }

        private void CalculateYemotHol(Activity[] allActivities, int[] saturdayActivityTypes, Time todayTime)
        {
            // Every activity outside saturdayActivityTypes, whatever its Time_Type, is first
            // computed from today's row.
            foreach (var item in allActivities.Where(t => !saturdayActivityTypes.Contains(t.Activity_Type)))
            {
                item.Start_Time = GetStartTime(todayTime, item);
            }
        }

        /// <summary>
        /// Offsets a column of the given day row by Calc_Value minutes, treating a null Calc_Value
        /// as 0. For example, Time_Type 1 with Sunset 19:05 and Calc_Value 15 gives 18:50. Results
        /// do not wrap at midnight: 00:10 minus 20 minutes is a negative TimeSpan.
        /// </summary>
        private TimeSpan GetStartTime(Time dayTime, Activity activity)
        {
            switch (activity.Time_Type)
            {
                case 1:
                    return dayTime.Sunset!.Value.Subtract(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 2:
                    return dayTime.Sunrise!.Value.Subtract(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 3:
                    return dayTime.TzetHakohavim!.Value;
                case 5:
                    return dayTime.TzetHakohavim!.Value.Add(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 7:
                    return dayTime.Sunset!.Value.Add(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 8:
                    return dayTime.HadlakatNerot!.Value.Subtract(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 9:
                    return dayTime.HadlakatNerot!.Value.Add(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 10:
                    return dayTime.Motzash!.Value.Subtract(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                case 11:
                    return dayTime.Motzash!.Value.Add(TimeSpan.FromMinutes(activity.Calc_Value.GetValueOrDefault()));
                default:
                    // Time types without a case, such as 4 and 6, keep the activity's stored
                    // Start_Time, which must then be set.
                    return activity.Start_Time!.Value;
            }
        }

        public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
        {
            // Adding 7 before the modulo keeps the difference non-negative. Wednesday (3) to
            // Saturday (6) gives 3 days, Sunday (0) to Friday (5) gives 12 % 7 = 5, and Saturday
            // to Saturday gives 0, so the current day counts as the next one. The time of day is
            // kept.
            int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
            return start.AddDays(daysToAdd);
        }

        public async Task<int> AddMessage(Message message)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                await context.Messages.AddAsync(message);
                await context.SaveChangesAsync();
                // id is read after saving, so a key generated by the database and written back by
                // EF is what gets returned.
                return message.id;
            }
        }

        public async Task<bool> RemoveMessage(int id)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // A stub holding only the key is attached as Deleted, so the row is removed
                // without being loaded. If no row has that id, EF reports the zero affected rows
                // as a DbUpdateConcurrencyException.
                var message = new Message { id = id };
                context.Attach(message).State = EntityState.Deleted;
                return await context.SaveChangesAsync() > 0;
            }
        }

        public async Task<bool> UpdateActivityTypes(int[] menusToActivate, int? expandedMenuId)
        {
            using (RemoteDbContext context = new RemoteDbContext())
            {
                // All types are loaded and then filtered in memory. The condition passes every
                // type whose Section_Id is not 1, section 2 included.
                foreach (ActivityType activityType in context.ActivityTypes.ToArray().Where(t => t.Section_Id != 1 || t.Section_Id == 2))
                {
                    // A type is active when its own id or its parent's id is listed. With
                    // menusToActivate {5}, type 5 and every type whose ParentRef is 5 become
                    // active, and all other processed types become inactive.
                    activityType.Active = menusToActivate.Contains(activityType.Id) || (activityType.ParentRef.HasValue && menusToActivate.Contains(activityType.ParentRef.Value));
                    // Only the type matching expandedMenuId is expanded; a null expandedMenuId
                    // collapses every processed type.
                    activityType.IsExpanded = activityType.Id == expandedMenuId;
                }
                // SaveChangesAsync counts only rows whose values actually changed, so this returns
                // false when every flag already matched.
                return await context.SaveChangesAsync() > 0;
            }
        }
    }
}
