/*
 * Contracts for data access. ISyanagoguesRepository reads the synagogues database through stored
 * procedure rows and plain tables, and writes messages, menu flags and daily times;
 * ITasksRepository loads and saves service tasks and scheduled menus.
 */
using EvteRel.IBL.DAL.Models.Tables;
using EvteRel.IBL.DAL.Models.Tasks;
using EvteRel.IBL.DAL.StoredProcedures;

namespace EvteRel.IBL.DAL.Repositories
{
    public interface ISyanagoguesRepository
    {
        List<SpGetActivities> GetActivities(int activityType);
        List<SpGetMenu> GetMenu(int sectionId);
        List<SpGetSynagogueActivity> GetSynagogueActivities(int synagogueId);
        SpGetSynagogueActivity GetSynagogueActivity(int activityId);
        List<SpGetSynagogues> GetSynagogues(int city_id);
        string? GetConfiguration(string name);
        List<Message> GetMessages();
        List<Activity> GetActivities();
        List<Time> GetTimes();
        /// <summary>
        /// The date is matched as dd/MM/yyyy text, and the tests expect KeyNotFoundException when
        /// no row has it.
        /// </summary>
        Task<Time> GetDateTimes(string date);
        List<ActivityType> GetActivityTypes();
        ActivityType? GetActivityType(int id);
        IReadOnlyCollection<Updaters_Permissions> GetUpdatersPermissions();
        Task<Time> GetSaturdayTimes();
        /// <summary>
        /// The tests show this computing start times, menu details, message flags and the
        /// LastUpdateDayTimes setting from today's, Friday's and Saturday's Times rows.
        /// </summary>
        void UpdateDayTimes();
        Task<int> AddMessage(Message message);
        Task<bool> RemoveMessage(int id);
        Task<bool> UpdateActivityTypes(int[] menusToActivate, int? expandedMenuId);
    }

    public interface ITasksRepository
    {
        Task<ServiceTask[]> GetTasks();
        Task<ServiceTask[]> GetActiveTasks();
        Task Update(ServiceTask task);
        Task<ScheduledMenu[]> GetActiveScheduledMenus();
        Task SaveScheduledMenu(ScheduledMenu scheduledMenu);
        Task<ScheduledMenu[]> GetScheduledMenus();
    }
}
